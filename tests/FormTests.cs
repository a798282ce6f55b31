/*
 * Drives PumpUpdateForm on the shared UI thread against pump processes started by StartPump, and
 * reads its private controls by field name. Constructing the form, clicking Connect and choosing a
 * file set the status texts and button states checked here. Start Update runs in the background,
 * so each run test pumps messages until RunEnded or a button text shows the outcome. Full runs are
 * proven by comparing the pump's flash file with the image WriteImage returns, after the form is
 * disposed.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Pump_Updater.Tests
{
    public class FormTests : Helpers
    {
        [Fact]
        public void Start_WithNoPump_AsksToConnect()
        {
            OnUiThread(() =>
            {
                using (PumpUpdateForm form = new PumpUpdateForm())
                {
                    Assert.Equal("Device Updater v1.0.4", form.Text);
                    Assert.Equal(" Put device in 'Update Software' and click 'Connect'", Get<TextBox>(form, "textBoxConnect").Text);
                    // No pump runs and Helpers' constructor reset portUSB, so constructing the
                    // form alone sets this status.
                    Assert.Equal("No device found for Update", Status(form));
                }
            });
        }

        [Fact]
        public void Connect_FindsAPumpStartedLater()
        {
            OnUiThread(() =>
            {
                using (PumpUpdateForm form = new PumpUpdateForm())
                {
                    form.Show();
                    // The pump starts only after the form exists, so the Connect click, not the
                    // constructor, has to find it.
                    StartPump(0);
                    Get<Button>(form, "buttonConnect").PerformClick();

                    Assert.Equal(" Device is connected in 'Update Software' mode", Get<TextBox>(form, "textBoxConnect").Text);
                    // The second status label shows the port of pump 0.
                    Assert.Equal("/dev/ttyUSB0", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel2").Text);
                    Assert.True(Get<Button>(form, "buttonFileOpen").Visible);
                }
            });
        }

        [Fact]
        public void Connect_WithTwoPumps_RefusesBoth()
        {
            StartPump(0);
            StartPump(1);
            // Both pumps run before the form is made, so its construction refuses them with no
            // Connect click.
            OnUiThread(() =>
            {
                using (PumpUpdateForm form = new PumpUpdateForm())
                    Assert.Equal("Only 1 device May Be Connected for Update", Status(form));
            });
        }

        [Fact]
        public void OpenUpdateFile_OffersStartOnlyForAGoodFile()
        {
            StartPump(0);
            string bad = Path.Combine(folder, "bad.s19");
            string good = Path.Combine(folder, "good.srec");
            // The first 12 characters of a valid S1 line plus "00" give S1060100010200: byte count
            // 06 but only five bytes follow, so reading fails.
            File.WriteAllText(bad, Record(1, 0x100, 1, 2, 3).Substring(0, 12) + "00\n");
            // 64 bytes at 0x100 give two 32-byte S3 records.
            WriteImage(good, Tuple.Create(0x100u, 64));
            OnUiThread(() =>
            {
                using (PumpUpdateForm form = new PumpUpdateForm())
                {
                    ChooseFile(form, bad);
                    Assert.Equal("File Read Error", Status(form));
                    Assert.False(Get<Button>(form, "buttonUpdate").Enabled);

                    // The same form takes the bad file first, so Start Update must turn enabled
                    // again when a good file follows.
                    ChooseFile(form, good);
                    Assert.Equal(good, Get<TextBox>(form, "textBoxUpdateFile").Text);
                    Assert.Equal("File Read Successfully - press Start Update", Status(form));
                    Assert.True(Get<Button>(form, "buttonUpdate").Enabled);
                }
            });
        }

        [Fact]
        public void StartUpdate_WritesTheFileToFlash()
        {
            StartPump(0);
            string file = Path.Combine(folder, "image.srec");
            // 5000 bytes at 0x1000 take 157 records, 156 full and one of 8 bytes; the image runs
            // to 0x4040, so the comparison also covers the zero gaps.
            byte[] image = WriteImage(file, Tuple.Create(0x1000u, 5000), Tuple.Create(0x3000u, 100), Tuple.Create(0x4000u, 64));
            OnUiThread(() =>
            {
                using (PumpUpdateForm form = new PumpUpdateForm())
                {
                    Button update = StartUpdate(form, file);
                    // The run ends when the Reboot Pump button shows.
                    Assert.True(PumpUntil(() => RunEnded(form)));

                    Assert.Equal("Update complete", Status(form));
                    // The progress text reports the file's size on disk.
                    Assert.Equal("Downloaded file: " + new FileInfo(file).Length + " bytes", Get<TextBox>(form, "textBoxProgress").Text);
                    Assert.Equal("Complete", update.Text);
                }
            });
            Assert.Equal(image, File.ReadAllBytes(FlashFile(0)));
        }

        [Fact]
        public void StopUpdate_ThenResume_WritesTheFileToFlash()
        {
            StartPump(0);
            string file = Path.Combine(folder, "image.srec");
            // One run of 1 << 20 bytes, which is 32768 records of 32 bytes.
            byte[] image = WriteImage(file, Tuple.Create(0u, 1 << 20));
            OnUiThread(() =>
            {
                using (PumpUpdateForm form = new PumpUpdateForm())
                {
                    Button update = StartUpdate(form, file);
                    // Once the progress bar reaches 10, the same button stops the run.
                    Assert.True(PumpUntil(() => Get<ProgressBar>(form, "progressBarDownload").Value >= 10));
                    update.PerformClick();
                    // Resume before the worker has ended does not start it again.
                    update.PerformClick();
                    // Stopping leaves the status at Download cancelled and turns the button into
                    // Resume Update.
                    Assert.True(PumpUntil(() => RunEnded(form)));
                    Assert.Equal("Download cancelled", Status(form));
                    Assert.Equal("Resume Update", update.Text);

                    // A third click after the run has ended resumes it; the flash file must still
                    // equal the whole image.
                    update.PerformClick();
                    Assert.True(PumpUntil(() => update.Text == "Complete"));
                    Assert.Equal("Update complete", Status(form));
                }
            });
            Assert.Equal(image, File.ReadAllBytes(FlashFile(0)));
        }

        [Fact]
        public void StartUpdate_WithThePumpGone_ShowsTheError()
        {
            var pump = StartPump(0);
            string file = Path.Combine(folder, "image.srec");
            WriteImage(file, Tuple.Create(0x1000u, 64));
            OnUiThread(() =>
            {
                using (PumpUpdateForm form = new PumpUpdateForm())
                {
                    form.Show();
                    ChooseFile(form, file);
                    // The pump exits after the file is chosen but before Start Update, so the run
                    // cannot open the port.
                    Signal(pump, "TERM");
                    pump.WaitForExit();
                    Get<Button>(form, "buttonUpdate").PerformClick();
                    Assert.True(PumpUntil(() => RunEnded(form)));

                    Assert.Equal("Failed to open USB data connection", Get<TextBox>(form, "textBoxProgress").Text);
                    // Contains, because the status may carry more text than the progress box.
                    Assert.Contains("Failed to open USB data connection", Status(form));
                }
            });
        }

        [Fact]
        public void Close_ClosesThePort()
        {
            StartPump(0);
            OnUiThread(() =>
            {
                // No using block: closing a shown form disposes it.
                PumpUpdateForm form = new PumpUpdateForm();
                form.Show();
                // The port is opened directly, relying on the form's construction having found the
                // pump.
                Assert.True(portUSB.Open());
                form.Close();
                Assert.Null(portUSB.ComPort);
            });
        }
    }
}
