/*
 * Runs Get_Trazanto_Calib.exe under Mono against a fake USB device tree and a local file-URL site,
 * then checks which calibration files in the bionova folder were replaced, left alone or never
 * created.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class ProgramTests
{
    /// <summary>
    /// Creates missing parent folders first, so one call can write deep into a fresh tree; the
    /// returned path serves later asserts and cleanup.
    /// </summary>
    static string Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void RefreshesTheFileOfEachConnectedTrazantoWhoseFileIsServed()
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), site = Path.Combine(root, "site");
        string bionova = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "bionova");
        // Each device folder gets the three files the stub reads; TESTSERVED becomes
        // USB\VID_07B3&PID_1439\TESTSERVED.
        foreach (string[] ids in new[] { new[] { "07b3", "1439", "TESTSERVED" }, new[] { "07b3", "1439", "TESTMISSING" }, new[] { "046d", "c077", "TESTMOUSE" } })
            for (int i = 0; i < 3; i++)
                Write(Path.Combine(root, "devices", ids[2], new[] { "idVendor", "idProduct", "serial" }[i]), ids[i]);
        // The site serves TESTSERVED and TESTMOUSE but not TESTMISSING, giving one refreshed, one
        // absent and one other-device case.
        Write(Path.Combine(site, "TESTSERVED_calibration_file.txt"), "new");
        Write(Path.Combine(site, "TESTMOUSE_calibration_file.txt"), "new");
        // These live in the shared application-data folder, not the temp root, so the finally
        // block deletes them by path.
        string served = Write(Path.Combine(bionova, "TESTSERVED_calibration_file.txt"), "old");
        string missing = Write(Path.Combine(bionova, "TESTMISSING_calibration_file.txt"), "old");
        try
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Get_Trazanto_Calib.exe") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["USB_DEVICES_DIR"] = Path.Combine(root, "devices");
            start.EnvironmentVariables["TRAZANTO_CALIB_URL"] = new Uri(site).AbsoluteUri + "/";
            // ReadToEnd returns only once the program closes its output, so the asserts run after
            // it is done.
            string output = Process.Start(start).StandardOutput.ReadToEnd();

            Assert.Equal("new", File.ReadAllText(served));
            Assert.Equal("old", File.ReadAllText(missing));
            Assert.Contains("Capaz el archivo no existe", output);
            // The site serves a TESTMOUSE file, yet none may appear here.
            Assert.Empty(Directory.GetFiles(bionova, "TESTMOUSE*"));
        }
        finally
        {
            File.Delete(served);
            File.Delete(missing);
            Directory.Delete(root, true);
        }
    }
}
