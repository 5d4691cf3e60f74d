/*
 * Tests the patient manager's settings files, parameters, translations, session timer and launcher
 * link against the data folder shipped beside the test binaries. The constructor points
 * XDG_DATA_HOME at a fresh temporary folder, clears the settings singletons and gives the program
 * an empty standard input. Dispose restores the command line, standard input, parameter callback
 * and singletons, all of which are static and shared between tests. Arguments writes a chosen
 * command line through reflection, Start loads a scene that reads it, and Link replaces standard
 * input with a pipe whose writing end plays the launcher.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using Solvira.PatientManager;
using Solvira.PatientManager.Settings;
using Solvira.Translate;
using UnityEngine;
using Xunit;

/// <summary>
/// Settings, parameters and translations (issue 8), the session timer and the launcher link
/// (issue 10). Settings files go to a temporary folder; the data folder is the shipped one that
/// the build copies beside the tests.
/// </summary>
public class PatientManagerTests : IDisposable
{
    /// <summary>
    /// Start passes this folder in the local-settings argument, so parameters and translations are
    /// read from it.
    /// </summary>
    private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "SolviraData");
    /// <summary>
    /// Private static field of Environment, reached by reflection. Arguments overwrites it so the
    /// program's own reading of the command line sees the arguments a test chooses, and Dispose
    /// writes the saved copy back.
    /// </summary>
    private static readonly FieldInfo CommandLine = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static);

    /// <summary>
    /// Both values are captured at construction, before any test changes them, so Dispose can put
    /// them back.
    /// </summary>
    private readonly string[] _commandLine = Environment.GetCommandLineArgs();
    private readonly TextReader _in = Console.In;
    private readonly string _local;

    public PatientManagerTests()
    {
        EngineHost.Reset();
        // Each test instance gets its own home folder, so settings files written by one test are
        // never found by the next.
        string home = Directory.CreateTempSubdirectory("patientmanager").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        // Folder under that home where the local and device settings files are expected; tests
        // write into it directly.
        _local = Path.Combine(home, "Solvira", "SolviraGPv3");
        LocalSettings.Singleton = null;
        CommonSettings.Singleton = null;
        // An empty reader puts standard input at its end from the start, so a test that never
        // calls Link receives no launcher messages.
        Console.SetIn(new StringReader(""));
    }

    public void Dispose()
    {
        CommandLine.SetValue(null, _commandLine);
        Console.SetIn(_in);
        GPv3.OnParameterValueChanged = null;
        LocalSettings.Singleton = null;
        CommonSettings.Singleton = null;
        DeviceSettings.Singleton = null;
    }

    /// <summary>The program's command line, as the launcher would give it.</summary>
    private static void Arguments(params string[] arguments)
    {
        // Element 0 holds a program name, as in GetCommandLineArgs, where the real arguments begin
        // at index 1.
        string[] all = new string[arguments.Length + 1];
        all[0] = "program";
        arguments.CopyTo(all, 1);
        CommandLine.SetValue(null, all);
    }

    private static void Start(string language = "en", bool quitManager = false)
    {
        // Both arguments are JSON text: local settings pointing at the data folder, and common
        // settings carrying the language that the translation theory varies.
        Arguments("--localSettings", "{\"paths\":{\"solviraData\":\"" + Data + "\"}}",
            "--commonSettings", "{\"localization\":{\"language\":\"" + language + "\"}}");
        // The builder runs on LoadScene; a QuitManager is added only when a test needs the session
        // timer.
        EngineHost.RegisterScene("Main", () =>
        {
            new GameObject("GPSynchronizer").AddComponent<GPSynchronizer>();
            if (quitManager)
            {
                new GameObject("QuitManager").AddComponent<QuitManager>();
            }
        });
        EngineHost.LoadScene("Main");
    }

    /// <summary>The launcher's end of a link on the program's standard input.</summary>
    private static StreamWriter Link()
    {
        // The server end writes and the client end, wrapped as Console.In, reads. AutoFlush sends
        // each WriteLine to the program at once instead of holding it in the writer's buffer.
        AnonymousPipeServerStream server = new AnonymousPipeServerStream(PipeDirection.Out);
        Console.SetIn(new StreamReader(new AnonymousPipeClientStream(PipeDirection.In, server.ClientSafePipeHandle)));
        return new StreamWriter(server) { AutoFlush = true };
    }

    [Fact]
    public void LocalSettingsSurviveRewriteTmpRecoveryAndYieldToTheArgument()
    {
        string path = Path.Combine(_local, "local.settings");
        string folder = Path.Combine(_local, "data");
        // A field the class does not have makes the file incomplete: it is read leniently and rewritten.
        Directory.CreateDirectory(_local);
        // Settings files are stored encrypted, so the content is written as plain JSON and passed
        // through Encryption before it goes to disk.
        File.WriteAllText(path, Encryption.Encrypt("{\"paths\":{\"solviraData\":\"" + folder + "\"},\"old\":1}"));
        Assert.True(FileLoader.ImportLocalSettings());
        Assert.DoesNotContain("\"old\"", Encryption.Decrypt(File.ReadAllText(path)));

        // A write interrupted before the move leaves only the .tmp copy.
        File.Move(path, path + ".tmp");
        // The singleton is cleared so the import reads from disk, where it has to bring the file
        // back under its own name and remove the .tmp copy.
        LocalSettings.Singleton = null;
        Assert.True(FileLoader.ImportLocalSettings());
        Assert.Equal(folder, LocalSettings.Singleton.paths.solviraData);
        Assert.True(File.Exists(path));
        Assert.False(File.Exists(path + ".tmp"));

        // When both a file and an argument exist, the argument wins and also reaches the project's
        // absolute data path.
        Arguments("--localSettings", "{\"paths\":{\"solviraData\":\"" + Data + "\"}}");
        Assert.True(FileLoader.ImportLocalSettings());
        Assert.Equal(Data, LocalSettings.Singleton.paths.solviraData);
        Assert.Equal(Data, Solvira.Tools.Projects.GetProject().BuildData.AbsoluteSolviraDataPath);
    }

    [Fact]
    public void ASettingsFileLackingAMemberIsReadAndWrittenBackComplete()
    {
        string path = Path.Combine(_local, "devices.settings");
        Directory.CreateDirectory(_local);
        // The member checked below is missing from this file, so the import has to fill it in and
        // write the file back; the number 1 is read as KFORCE_PLATES_V3.
        File.WriteAllText(path, Encryption.Encrypt("{\"forcePlateDevice\":1,\"staticVRDetected\":true}"));

        Assert.True(FileLoader.ImportDeviceSettings());
        Assert.Equal((ForcePlateDevice.KFORCE_PLATES_V3, true), (DeviceSettings.Singleton.forcePlateDevice, DeviceSettings.Singleton.staticVRDetected));
        Assert.Contains("\"KFORCE\"", Encryption.Decrypt(File.ReadAllText(path)));
    }

    [Fact]
    public void ParametersKeepTheirDeclaredType()
    {
        Start();
        string changed = null;
        GPv3.OnParameterValueChanged = key => changed = key;

        // SESSION_DURATION is declared as an int, so reading it as a float throws, while
        // TryGetParameter answers the type mismatch with the default it was given.
        Assert.Throws<InvalidTypeException>(() => GPv3.GetParameter<float>("SESSION_DURATION"));
        Assert.Throws<InvalidParameterException>(() => GPv3.GetParameter<int>("NO_SUCH_PARAMETER"));
        Assert.Equal(1.5f, GPv3.TryGetParameter("SESSION_DURATION", 1.5f));

        // A successful set calls OnParameterValueChanged with the key; setting a value of another
        // type is refused with InvalidTypeException.
        GPv3.SetParameter("SCREEN_MODE", 1);
        Assert.Equal("SCREEN_MODE", changed);
        Assert.Equal(1, GPv3.GetParameter<int>("SCREEN_MODE"));
        Assert.Throws<InvalidTypeException>(() => GPv3.SetParameter("SCREEN_MODE", "1"));
    }

    [Fact]
    public void ShippedDataFilesParse()
    {
        // Only the data path is needed here, so the local settings are set directly, with no scene
        // or command line.
        LocalSettings.Singleton = new LocalSettings { paths = { solviraData = Data } };
        Assert.Contains("SESSION_DURATION", FileLoader.ImportParametersFile().Keys);
        Assert.Contains("SCREEN_MODE", FileLoader.ImportParametersFile().Keys);
        Assert.NotNull(FileLoader.ImportResultsFile());
        // Some keys include their quotes as part of the key, so those terms keep the escaped
        // quotes.
        string[] terms = { "quit_button_label", "start_button_label", "pause_button_label", "\"exercice_tilt\"",
            "\"exercice_impulse\"", "\"exercice_flexible\"", "\"remainingDuration\"", "\"elapsedDuration\"" };
        foreach (string language in new[] { "en", "fr" })
        {
            var translations = FileLoader.ImportTranslationFile(language);
            // Both languages must give a non-empty text for every term.
            Assert.All(terms, term => Assert.False(string.IsNullOrEmpty(translations[term])));
        }
    }

    [Theory]
    [InlineData("fr", "QUITTER", "Inclinaison", "Poids : ")]
    [InlineData("en", "QUIT", "Tilt", "Weight: ")]
    [InlineData("de", "QUIT", "Tilt", "Weight: ")]
    public void TheCommonSettingsLanguageChoosesTheLabels(string language, string quit, string tilt, string weight)
    {
        // A language other than fr or en, here de, is expected to show the English labels.
        Start(language);

        Assert.Equal(quit, GPv3.GetTranslation("quit_button_label"));
        Assert.Equal(tilt, GPv3.GetTranslation("\"exercice_tilt\""));
        // TranslateText picks between the English and French strings passed in, using the same
        // language setting.
        Assert.Equal(weight, TranslateText.GetTranslation("Weight: ", "Poids : "));
    }

    [Fact]
    public void PlayAndPauseDriveTheElapsedTime()
    {
        using StreamWriter launcher = Link();
        Start(quitManager: true);

        // The pause is followed by some running time, so the command is read before the frozen
        // value is taken.
        launcher.WriteLine("pause");
        EngineHost.RunFor(0.2f);
        float paused = QuitManager.ElapsedTime;
        EngineHost.RunFor(0.5f);
        Assert.Equal(paused, QuitManager.ElapsedTime);

        launcher.WriteLine("play");
        EngineHost.RunFor(0.5f);
        // About 0.5 s of play should be counted; the 0.3 to 0.7 range leaves room for frame timing
        // around the command.
        Assert.InRange(QuitManager.ElapsedTime - paused, 0.3f, 0.7f);
    }

    [Fact]
    public void TheLinkedSessionQuitsOnItsDuration()
    {
        using StreamWriter launcher = Link();
        Start(quitManager: true);
        float elapsedBeforeQuit = 0;
        QuitManager.Instance.OnBeforeQuit.AddListener(() => elapsedBeforeQuit = QuitManager.ElapsedTime);

        // The launcher sends parameters as a single JSON line. A duration of 2 must end the
        // session, which is checked against a 4 s limit.
        launcher.WriteLine("{\"SESSION_DURATION\": 2}");
        Assert.True(EngineHost.RunUntilQuit(4));

        Assert.Equal(2, GPv3.GetParameter<int>("SESSION_DURATION"));
        // OnBeforeQuit records the elapsed time just before the program ends; it must lie between
        // the 2 s duration and half a second after it.
        Assert.InRange(elapsedBeforeQuit, 2f, 2.5f);
    }

    [Fact]
    public void WithoutTheLinkTheSessionHasNoLimit()
    {
        // Standard input is still the empty reader from the constructor, so no link is up. The
        // duration set directly must not end the program: 2.5 s later it is still running, with
        // the timer past 2 s.
        Start(quitManager: true);
        GPv3.SetParameter("SESSION_DURATION", 2);

        Assert.False(EngineHost.RunUntilQuit(2.5f));
        Assert.True(QuitManager.ElapsedTime >= 2f);
    }
}
