/* Stand-in for the web page that hosts a WebGL build: the functions that Javascript.cs imports
   from "__Internal". Built by Assembly-CSharp.csproj into lib__Internal.so, the name the runtime
   tries for "__Internal" beside the program. Each call is printed with its values on standard
   output, one line a call, flushed at once. A bool arrives as a 4-byte int (the default marshalling). */
#include <stdio.h>

static void end_array(int length)
{
    printf("], %d)\n", length);
    fflush(stdout);
}

void Ready(void)
{
    printf("Ready()\n");
    fflush(stdout);
}

void ReturnInt(const char *head, int value)
{
    printf("ReturnInt(\"%s\", %d)\n", head, value);
    fflush(stdout);
}

void ReturnBool(const char *head, int value)
{
    printf("ReturnBool(\"%s\", %s)\n", head, value ? "true" : "false");
    fflush(stdout);
}

void ReturnFloat(const char *head, float value)
{
    printf("ReturnFloat(\"%s\", %g)\n", head, value);
    fflush(stdout);
}

void ReturnDouble(const char *head, double value)
{
    printf("ReturnDouble(\"%s\", %g)\n", head, value);
    fflush(stdout);
}

void ReturnString(const char *head, const char *value)
{
    printf("ReturnString(\"%s\", \"%s\")\n", head, value);
    fflush(stdout);
}

void ReturnFloatArray(const char *head, const float *value, int length)
{
    printf("ReturnFloatArray(\"%s\", [", head);
    for (int i = 0; i < length; i++)
        printf(i ? ", %g" : "%g", value[i]);
    end_array(length);
}

void ReturnDoubleArray(const char *head, const double *value, int length)
{
    printf("ReturnDoubleArray(\"%s\", [", head);
    for (int i = 0; i < length; i++)
        printf(i ? ", %g" : "%g", value[i]);
    end_array(length);
}

void ReturnIntArray(const char *head, const int *value, int length)
{
    printf("ReturnIntArray(\"%s\", [", head);
    for (int i = 0; i < length; i++)
        printf(i ? ", %d" : "%d", value[i]);
    end_array(length);
}
