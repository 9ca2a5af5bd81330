/*
 * Tests that getMachineId keeps one id in an ini file's [machineid] section without touching other
 * sections, and that CheckRegister returns 0 for mismatched or empty input.
 */
using System;
using System.IO;
using System.Linq;
using PubMethod;
using Xunit;

public class RegAppTests
{
    /// <summary>
    /// A GUID folder under temp keeps each test's files apart.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "pubmethod-reg-" + Guid.NewGuid());

    [Fact]
    public void GetMachineIdWritesTheIdOnceAndKeepsOtherSections()
    {
        // The "new" subfolder is never created here, so the first call has to create it.
        string ini = Path.Combine(dir, "new", "reg.ini");

        RegApp.getMachineId(ini);
        RegApp.getMachineId(ini);

        string[] lines = File.ReadAllLines(ini);
        Assert.Equal("[machineid]", lines[0]);
        string id = Assert.Single(lines, l => l.StartsWith("machineid=")).Substring("machineid=".Length);
        Assert.NotEmpty(id);

        string other = Path.Combine(dir, "other.ini");
        File.WriteAllLines(other, new[] { "[server]", "port=80", "[machineid]", "machineid=old" });
        RegApp.getMachineId(other);
        // Expecting the first file's id here means the id must stay the same across files, with
        // "old" replaced in place.
        Assert.Equal(new[] { "[server]", "port=80", "[machineid]", "machineid=" + id }, File.ReadAllLines(other));
    }

    [Fact]
    public void CheckRegisterRefusesWrongCodesOtherMachinesAndEmptyValues()
    {
        string ini = Path.Combine(dir, "reg.ini");
        RegApp.getMachineId(ini);
        string id = File.ReadAllLines(ini).Single(l => l.StartsWith("machineid=")).Substring("machineid=".Length);

        Assert.Equal(0, RegApp.CheckRegister(id, "123456789012"));
        // Picks an id that is sure to differ from this machine's.
        Assert.Equal(0, RegApp.CheckRegister(id == "12345" ? "54321" : "12345", "123456789012"));
        Assert.Equal(0, RegApp.CheckRegister("", ""));
        Assert.Equal(0, RegApp.CheckRegister(id, null));
    }
}
