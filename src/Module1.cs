/*
 * Parses a serial number from the first argument, opens a futekController for it, then prints one
 * force reading in mN per input line.
 */
using System;
using System.Threading;

static class Module1
{
    public static void exit(int code)
    {
        Environment.Exit(code);
    }

    public static void Sleep(int milliseconds)
    {
        Thread.Sleep(milliseconds);
    }

    static void Main(string[] args)
    {
        futekController futek = new futekController(Int32.Parse(args[0]));

        System.Console.WriteLine("press enter for a reading");
        // ReadLine returns null once standard input ends, which stops the loop and lets Main
        // return.
        while (System.Console.ReadLine() != null)
        {
            System.Console.WriteLine("force = " + futek.getCurrentForce() + " mN");
        }
    }
}
