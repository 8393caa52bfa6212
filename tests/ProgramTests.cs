using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class ProgramTests
{
    // Calibration: s/n 12345, offset 500000, fullscale 700000, load 1000, decimal point 1, unit code 0.
    private const string calibration = "12345\n500000\n700000\n1000\n1\n0\n";

    // Runs the built program on a device file, presses enter `readings` times and returns its output.
    private static (string output, int exitCode) run(string counts, string serial, int readings)
    {
        string device = Path.GetTempFileName();
        File.WriteAllText(device, calibration + counts);
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "futekController.dll " + serial)
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["FUTEK_DEVICE"] = device;
        using Process program = Process.Start(start);
        program.StandardInput.Write(new string('\n', readings));
        program.StandardInput.Close();
        string output = program.StandardOutput.ReadToEnd();
        program.WaitForExit();
        File.Delete(device);
        return (output, program.ExitCode);
    }

    private static double[] forces(string output)
    {
        return output.Split('\n').Where(line => line.StartsWith("force = "))
            .Select(line => double.Parse(line.Substring(8, line.Length - 11))).ToArray();
    }

    [Fact]
    public void startCalibratesTaresAndReadsForce()
    {
        // The first two counts are read during calibration; the second one is the tare (5 units).
        var (output, exitCode) = run("510000\n510000\n600000\n650000\n", "12345", 2);

        Assert.Equal(0, exitCode);
        Assert.Contains("device handle: 1", output);
        Assert.Contains("board reset.", output);
        Assert.Contains("fullscale load = 1000", output);
        double[] read = forces(output);
        Assert.Equal(2, read.Length);
        Assert.Equal(9.8 * 45, read[0], 9);
        Assert.Equal(9.8 * 70, read[1], 9);
    }

    [Fact]
    public void errorCountIsAskedAgainButNotForever()
    {
        var (output, _) = run("500000\n500000\nError\nError\n520000\n", "12345", 1);

        Assert.Equal(9.8 * 10, Assert.Single(forces(output)), 9);

        // A device that only answers Error from here on ends the program instead of hanging it.
        var (lost, exitCode) = run("500000\n500000\nError\n", "12345", 1);

        Assert.Contains("could not read normal data...quitting", lost);
        Assert.Empty(forces(lost));
        Assert.Equal(255, exitCode);
    }

    [Fact]
    public void wrongSerialQuitsWith255()
    {
        var (output, exitCode) = run("500000\n", "54321", 1);

        Assert.Contains("couldn't connect, quitting...", output);
        Assert.DoesNotContain("resetting board", output);
        Assert.Equal(255, exitCode);
    }
}
