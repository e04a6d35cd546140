using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using OPC_Blitz2008_1;
using Xunit;

/// <summary>
/// Form1 as Main creates it, shown, its buttons clicked through their controls and its messages
/// pumped so that Timer1 ticks; the server is the stand-in beside the program.
/// </summary>
public class Form1Tests
{
    /// <summary>
    /// Application.DoEvents lets the form's timer tick on the test thread, and the short sleep
    /// keeps the loop from spinning.
    /// </summary>
    private static void Pump(int milliseconds)
    {
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < milliseconds)
        {
            Application.DoEvents();
            Thread.Sleep(5);
        }
    }

    private static Form1 Connected()
    {
        var form = new Form1();
        form.Show();
        form.ConnectOPC.PerformClick();
        // Waits 200 ms so that the timer can poll at least once before a test reads the label or
        // text boxes.
        Pump(200);
        return form;
    }

    private static int TickCount(Form1 form)
    {
        // If the label does not match, the group value is empty and int.Parse throws, which fails
        // the test.
        return int.Parse(Regex.Match(form.Label1.Text, @"^Connected to OPC (\d+)$").Groups[1].Value);
    }

    [Fact]
    public void MainOpensTheWindowNotConnected()
    {
        string title = null, status = null;
        EventHandler idle = null;
        // The handler runs once Main's message loop is idle, removes itself so it runs only once,
        // and closes the form so that Main returns.
        idle = (s, e) =>
        {
            Application.Idle -= idle;
            var form = (Form1)Application.OpenForms[0];
            title = form.Text;
            status = form.Label1.Text;
            form.Close();
        };
        Application.Idle += idle;
        Form1.Main();
        Assert.Equal("Ixbeza MP2300Siec OPC Demo", title);
        Assert.Equal("Not Connected", status);
    }

    [Fact]
    public void ConnectPollsTheCountAndPositions()
    {
        using (var form = Connected())
        {
            Assert.True(form.Timer1.Enabled);
            int first = TickCount(form);
            Pump(200);
            Assert.True(TickCount(form) > first);
            // A zero position shows as ".000" with no leading digit, which is why the pattern uses
            // \d*.
            Assert.Matches(@"^\d*\.\d{3}$", form.TextBox1.Text);
            Assert.Matches(@"^\d*\.\d{3}$", form.TextBox2.Text);
        }
    }

    [Fact]
    public void ConnectWithNoServerShowsTheErrorAndLeavesTheTimerOff()
    {
        string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PcosServer.dll");
        File.Move(server, server + ".off");
        try
        {
            using (var form = new Form1())
            {
                form.Show();
                form.ConnectOPC.PerformClick();
                Assert.Equal("Cannot create ActiveX component.", form.Label1.Text);
                Assert.False(form.Timer1.Enabled);
                Assert.Null(form.OpcSrv);
            }
        }
        finally
        {
            // Puts the server back even when an assert fails, so the later tests can still
            // connect.
            File.Move(server + ".off", server);
        }
    }

    [Fact]
    public void JogSpeedsMoveTheirOwnAxis()
    {
        using (var form = Connected())
        {
            form.TextBox3.Text = "abc";
            form.SetSpeed1.PerformClick();
            Assert.Equal("Write error", form.TextBox3.Text);
            form.TextBox3.Text = "360";
            form.SetSpeed1.PerformClick();
            Pump(500);
            // At 360 degrees per second, 500 ms moves about 180 degrees; checking only for more
            // than 90 allows for timer and cache delays.
            Assert.True(double.Parse(form.TextBox1.Text) > 90);
            Assert.Equal(".000", form.TextBox2.Text);
            form.TextBox4.Text = "360";
            form.SetSpeed2.PerformClick();
            Pump(500);
            Assert.True(double.Parse(form.TextBox2.Text) > 90);
            form.Disconnect.PerformClick();
            // These clicks after Disconnect pass only if they throw nothing.
            form.SetSpeed1.PerformClick();
            form.SetSpeed2.PerformClick();
        }
    }

    [Fact]
    public void UpdateRateBoundsHowFreshTheCachedValueIs()
    {
        using (var form = Connected())
        {
            form.TextBox5.Text = "60000";
            Pump(100);
            form.TextBox5.Text = "";
            form.SetSpeed1.PerformClick();
            Pump(500);
            // With a 60000 ms UpdateRate, the cached position read before the speed changed is
            // still returned, so it stays at zero.
            Assert.Equal(".000", form.TextBox1.Text);
            form.TextBox5.Text = "100";
            Pump(300);
            Assert.True(double.Parse(form.TextBox1.Text) > 90);
        }
    }

    [Fact]
    public void DisconnectReleasesTheGroupAndServer()
    {
        using (var form = Connected())
        {
            form.Disconnect.PerformClick();
            Assert.False(form.Timer1.Enabled);
            Assert.Null(form.srwGroup);
            Assert.Null(form.OpcSrv);
            Assert.Equal("Not Connected...", form.Label1.Text);
        }
    }

    [Fact]
    public void DisconnectNeverConnectedOnlyChangesTheStatus()
    {
        using (var form = new Form1())
        {
            form.Show();
            form.Disconnect.PerformClick();
            Assert.Equal("Not Connected...", form.Label1.Text);
        }
    }

    [Fact]
    public void ClosingTearsDownAndIsANoOpWhenNeverConnected()
    {
        var never = new Form1();
        never.Show();
        never.Close();
        var form = Connected();
        form.Close();
        Assert.False(form.Timer1.Enabled);
        Assert.Null(form.srwGroup);
        Assert.Null(form.OpcSrv);
    }

    [Fact]
    public void OpcClientBrowsesConnectsAndDisconnects()
    {
        var client = new OpcClient();
        Assert.Contains("OPC.OUT.PCOS.21", client.BrowseOPCServers());
        Assert.Equal("", client.Connect("any name"));
        client.Disconnect();
    }
}
