/*
 * Sends values to the hosting page through functions imported from __Internal. Each public Return
 * overload forwards a header string and a value to the matching import. Arrays are sent with their
 * length, and bool arrays are first turned into 1/0 ints and sent through ReturnIntArray.
 */
using System.Runtime.InteropServices;
using System.Linq;

/// <summary>
/// Methods that send information to the hosting page.
/// Note that a stub is given for unmanaged languages (i.e. Javascript)
/// </summary>
public static class Javascript
{
    #region Imports

    [DllImport("__Internal")]
    static extern void ReturnInt(string head, int value);

    [DllImport("__Internal")]
    static extern void ReturnBool(string head, bool value);

    [DllImport("__Internal")]
    static extern void ReturnFloat(string head, float value);

    [DllImport("__Internal")]
    static extern void ReturnDouble(string head, double value);

    [DllImport("__Internal")]
    static extern void ReturnString(string head, string value);

    [DllImport("__Internal")]
    static extern void ReturnFloatArray(string head, float[] value, int length);

    [DllImport("__Internal")]
    static extern void ReturnDoubleArray(string head, double[] value, int length);

    [DllImport("__Internal")]
    static extern void ReturnIntArray(string head, int[] value, int length);

    /// <summary>
    /// Ready is public and is called directly, as Setter.Start does, with no header or value.
    /// </summary>
    [DllImport("__Internal")]
    public static extern void Ready();
    #endregion

    #region Methods

    public static void Return(string head, float value)
    {
        ReturnFloat(head, value);
    }

    public static void Return(string head, int value)
    {
        ReturnInt(head, value);
    }

    public static void Return(string head, bool value)
    {
        ReturnBool(head, value);
    }

    public static void Return(string head, double value)
    {
        ReturnDouble(head, value);
    }


    public static void Return(string head, string value)
    {
        ReturnString(head, value);
    }


    public static void Return(string head, bool[] value)
    {
        // Each bool becomes 1 or 0 because bool arrays travel through the int-array import; {true,
        // false, true} reaches the page as [1, 0, 1] with length 3.
        ReturnIntArray(head,value.Select(theBool => theBool ? 1 : 0).ToArray(),value.Length);
    }


    public static void Return(string head, float[] value)
    {
        // A null array throws when Length is read, before the import is called.
        ReturnFloatArray(head, value, value.Length);
    }


    public static void Return(string head, double[] value)
    {
        ReturnDoubleArray(head, value, value.Length);
    }


    public static void Return(string head, int[] value)
    {
        ReturnIntArray(head, value, value.Length);
    }

    #endregion
}
