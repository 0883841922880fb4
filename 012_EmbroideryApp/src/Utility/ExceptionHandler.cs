using System;

namespace EmbroideryApp.Utility;
public static class ExceptionHandler
{
    public static void LogError(string methodName, Exception ex) 
    {
        Console.WriteLine("Error in " + methodName + ": " + ex.Message);
    }

}
