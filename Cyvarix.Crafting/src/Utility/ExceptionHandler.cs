/*
 * Writes a method name and an exception message to the console as one line.
 */
using System;

namespace Cyvarix.Crafting.Utility;
public static class ExceptionHandler
{
    public static void LogError(string methodName, Exception ex) 
    {
        Console.WriteLine("Error in " + methodName + ": " + ex.Message);
    }

}
