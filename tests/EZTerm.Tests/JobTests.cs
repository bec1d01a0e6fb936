/*
 * Runs the real MainForm through a Terminal, one Terminal per test. Each test acts through menu
 * clicks, raised key events or typed characters. It plays the board by writing to the far end of
 * the pseudo-terminal pair, then pumps messages until the board's Received text or the Screen text
 * matches. A modal form blocks the call that opens it, so each Terminal.Answer is queued before
 * that call and runs from a timer inside the modal's own message loop.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EZTerm.Tests
{
	/// <summary>One test a job of ../shared/PROJECT.md, through the real menus, keys and line.</summary>
	public class JobTests
	{
		/// <summary>
		/// Returns the text of every checked item under a top-level menu; the Mode menu checks two,
		/// a display mode and a line mode.
		/// </summary>
		private static string[] Checked(Terminal t, string menu)
		{
			return t.Menu(menu).MenuItems.Cast<MenuItem>().Where(i => i.Checked).Select(i => i.Text).ToArray();
		}

		/// <summary>The board takes the commands in turn, each answered with its echo and prompt.</summary>
		private static void Prompts(Terminal t, params string[] commands)
		{
			// sent holds every command so far, so each wait checks the whole series. After
			// "printenv" and "saveenv" it waits for Received to end "printenv\nsaveenv\n", then
			// answers with the echo, LF CR and a prompt.
			string sent = "";
			foreach (string command in commands)
			{
				sent += command + "\n";
				Assert.True(Terminal.Wait(() => t.Received.EndsWith(sent)), t.Received);
				t.Send(command + "\n\rA9M2410> ");
			}
		}

		private static bool SaveAs(Form f, string file)
		{
			// The only ComboBox with empty text is taken as the file-name box; Single throws
			// unless there is exactly one.
			Terminal.Controls(f).OfType<ComboBox>().Single(c => c.Text == "").Text = file;
			return Terminal.Click(f, "Save");
		}

		[Fact]
		public void StartReadsSettingsAndListsCommands()
		{
			// Without the Developer line, the expected line settings are 38400 8 None 1 rather
			// than the file's 9600 7 E 2.
			using (Terminal t = new Terminal(2, false))
			{
				Assert.Equal(new[] { "F1 - Show environment", "Ctrl-F2 - Set date", "F3 - Network", "F5 - Log on", "F6 - Log off", "Shift-F7 - Reset" },
					t.Menu("Commands").MenuItems.Cast<MenuItem>().Select(i => i.Text));
				Assert.Equal(new[] { "COM1" }, Checked(t, "Port"));
				Assert.Equal(new[] { "38400" }, Checked(t, "BPS"));
				Assert.Equal(new[] { "8" }, Checked(t, "Data Bits"));
				Assert.Equal(new[] { "None" }, Checked(t, "Parity"));
				Assert.Equal(new[] { "1" }, Checked(t, "Stop  bits"));
				Assert.False(t.Menu("BPS").Visible || t.Menu("Mode").Visible || t.Menu("Log file").Visible);
			}
			using (Terminal t = new Terminal(2, true))
			{
				Assert.Equal(6, t.Menu("Commands").MenuItems.Count);
				Assert.Equal(new[] { "9600" }, Checked(t, "BPS"));
				Assert.Equal(new[] { "7" }, Checked(t, "Data Bits"));
				Assert.Equal(new[] { "Even" }, Checked(t, "Parity"));
				Assert.Equal(new[] { "2" }, Checked(t, "Stop  bits"));
				// DisplayMode=2 checks Semi-Text, and CommsMode=RS485 checks RS485.
				Assert.Equal(new[] { "Semi-Text", "RS485" }, Checked(t, "Mode"));
				Assert.True(t.Menu("BPS").Visible && t.Menu("Mode").Visible && t.Menu("Log file").Visible);
			}
		}

		[Fact]
		public void TextDisplayBreaksLinesAndErases()
		{
			using (Terminal t = new Terminal(3))
			{
				// the board's lines end LF CR, and it echoes a backspace as "\b \b"
				Action<string, string> shows = (chunk, screen) =>
				{
					t.Send(chunk);
					Assert.True(Terminal.Wait(() => t.Screen == "ab\n\r" + screen), t.Screen);
				};
				// Every expected screen begins with the first chunk's "ab\n\r"; the "\b \b" echo
				// takes the p back off.
				shows("ab\n\r", "");
				shows("A9M2410> ", "A9M2410> ");
				shows("p", "A9M2410> p");
				shows("\b \b", "A9M2410> ");
				shows("v\n\r", "A9M2410> v\n\r");
			}
		}

		[Fact]
		public void BinaryAndSemiTextShowBytes()
		{
			using (Terminal t = new Terminal(1))
			{
				t.Send("12\r");
				// The "\r\n" after 0D comes only once no byte has arrived for the 50 ms
				// NewLineDelay.
				Assert.True(Terminal.Wait(() => t.Screen == "\"12\" 0D \r\n"), t.Screen);
				t.Menu("Mode", "Semi-Text").PerformClick();
				// Clicking a Mode item clears the screen, so the expectation starts fresh. Of the
				// 70 bytes of 02, 65 share the first line with A, 1 and 01, and the last 5 go on
				// the next line.
				t.Send("A1\x01" + new string('\x02', 70));
				string full = "\"A1\" 01 " + string.Concat(Enumerable.Repeat("02 ", 65));
				Assert.True(Terminal.Wait(() => t.Screen == full + "\r\n02 02 02 02 02 \r\n"), t.Screen);
			}
		}

		[Fact]
		public void TypedCharactersGoToTheBoardAndItsEchoShows()
		{
			using (Terminal t = new Terminal())
			{
				// Typed characters go out as they are and are not shown; only the board's echo
				// reaches the screen.
				t.Type("ls\r");
				Assert.True(Terminal.Wait(() => t.Received == "ls\r"));
				t.Send("ls\n\r");
				Assert.True(Terminal.Wait(() => t.Screen == "ls\n\r"));
			}
		}

		[Fact]
		public void CommandsRunFromMenuAndKeysOnePerPrompt()
		{
			using (Terminal t = new Terminal(4))
			{
				t.Menu("Commands", "F1 - Show environment").PerformClick();
				Assert.True(Terminal.Wait(() => t.Received == "printenv\n"));
				t.Key(Keys.F1); // refused: saveenv is pending
				Prompts(t, "printenv", "saveenv");
				t.Key(Keys.F1);
				Prompts(t, "printenv", "saveenv");
				// The Reset macro has Confirm=Y, so the key opens a question; answering No must
				// send nothing. The 500 ms pump lets any stray byte arrive before the exact
				// comparison.
				Terminal.Answer(f => Terminal.Click(f, "No"));
				t.Key(Keys.F7 | Keys.Shift);
				Terminal.Pump(500);
				Assert.Equal("printenv\nsaveenv\nprintenv\nsaveenv\n", t.Received);
			}
		}

		[Fact]
		public void DateTimeSendsThePcClock()
		{
			using (Terminal t = new Terminal(4))
			{
				// The sent time has whole seconds only, so the lower bound is one second early.
				DateTime before = DateTime.Now.AddSeconds(-1);
				t.Key(Keys.F2 | Keys.Control);
				Assert.True(Terminal.Wait(() => t.Received.EndsWith("\n")));
				DateTime sent = DateTime.ParseExact(t.Received, "'date 'MMddHHmmyyyy'.'ss'\n'", CultureInfo.InvariantCulture);
				Assert.InRange(sent, before, DateTime.Now);
			}
		}

		[Fact]
		public void TcpIpSettingsAreReadCheckedAndSet()
		{
			using (Terminal t = new Terminal(3))
			{
				t.Send("A9M2410> ");
				Assert.True(Terminal.Wait(() => t.Screen == "A9M2410> "));
				string shown = null, focused = null;
				bool refused = false;
				// Runs inside the modal TCP/IP dialog. A three-part address with Save must raise a
				// message box, which the nested Answer closes. The dialog must stay open with
				// focus on the bad box before the corrected address is saved.
				Terminal.Answer(f =>
				{
					Control.ControlCollection c = f.Controls;
					shown = string.Join(" ", new[] { "IpAddressTB", "NetMaskTB", "DNSTB", "ServerIPTB" }.Select(n => c[n].Text)) +
						" " + ((CheckBox)c["DHCPCB"]).Checked;
					c["IpAddressTB"].Text = "192.0.2";
					Terminal.Answer(m => m != f && Terminal.Click(m, "OK"));
					Terminal.Click(f, "Save");
					refused = f.Visible;
					focused = f.ActiveControl.Name;
					c["IpAddressTB"].Text = "192.0.2.20";
					return Terminal.Click(f, "Save");
				});
				t.Menu("Commands", "F3 - Network").PerformClick();
				Assert.True(Terminal.Wait(() => t.Received == "printenv\n"));
				// The reply to printenv comes in two writes, so the form must gather a reply
				// across chunks.
				t.Send("print");
				Assert.True(Terminal.Wait(() => t.Screen == "A9M2410> print"));
				// lines that end CR LF are read as well as the board's LF CR
				t.Send("env\n\rbootdelay=3\n\ripaddr=192.0.2.10\r\nnetmask=255.255.255.0\n\rserverip=192.0.2.1\r\n" +
					"DNS=192.0.2.53\r\nDHCP=1\n\rA9M2410> ");
				// Only ipaddr differs from what was read, yet every setting is sent back, one per
				// prompt, then saveenv and printenv.
				Prompts(t, "setenv ipaddr 192.0.2.20", "setenv serverip 192.0.2.1", "setenv netmask 255.255.255.0",
					"setenv DNS 192.0.2.53", "setenv DHCP 1", "saveenv", "printenv");
				Assert.Equal("192.0.2.10 255.255.255.0 192.0.2.53 192.0.2.1 True", shown);
				Assert.True(refused);
				Assert.Equal("IpAddressTB", focused);
			}
		}

		[Fact]
		public void LoggingWritesReceivedLinesToTheChosenFile()
		{
			using (Terminal t = new Terminal(3))
			{
				string first = Path.Combine(t.Folder, "first.txt"), second = Path.Combine(t.Folder, "second.txt");
				// Starting a log asks for a file, so the save dialog is answered before the menu
				// click.
				Terminal.Answer(f => SaveAs(f, first));
				t.Menu("Commands", "F5 - Log on").PerformClick();
				t.Send("one\n\r");
				Assert.True(Terminal.Wait(() => t.Screen == "one\n\r"));
				t.Menu("Log file", "Stop").PerformClick();
				Terminal.Answer(f => SaveAs(f, second));
				t.Menu("Log file", "Start").PerformClick();
				t.Send("two\n\rthree\r\n");
				Assert.True(Terminal.Wait(() => t.Screen == "one\n\rtwo\n\rthree\r\n"));
				t.Key(Keys.F6);
				// The first line of each log is left unchecked; received lines start at the
				// second. F6 stops the log, so the files can be read.
				Assert.Equal("one", File.ReadAllLines(first)[1]);
				Assert.Equal(new[] { "two", "three" }, File.ReadAllLines(second).Skip(1));
			}
		}

		[Fact]
		public void BootStartupIsAnsweredAndQueuedCommandsGoAtPrompts()
		{
			using (Terminal t = new Terminal(4))
			{
				Terminal.Answer(f => Terminal.Click(f, "Yes"));
				t.Key(Keys.F7 | Keys.Shift);
				Assert.True(Terminal.Wait(() => t.Received == "reset\n"));
				// The ini's Startup text "Hit any key" makes the form send a bare "\n". The
				// macro's printenv then waits for the prompt.
				t.Send("reset\n\rresetting ...\n\rHit any key to stop autoboot: 3");
				Assert.True(Terminal.Wait(() => t.Received == "reset\n\n"), t.Received);
				t.Send("\n\rA9M2410> ");
				Assert.True(Terminal.Wait(() => t.Received == "reset\n\nprintenv\n"), t.Received);
			}
		}

		[Fact]
		public void PortSettingsReopenTheLineAndMoveTheChecks()
		{
			using (Terminal t = new Terminal(3))
			{
				// Only COM1 and BOARD exist in the folder, so opening COM2 fails and its message
				// box is closed with OK.
				Terminal.Answer(f => Terminal.Click(f, "OK"));
				t.Menu("Port", "COM2").PerformClick();
				Assert.Equal(new[] { "COM2" }, Checked(t, "Port"));
				t.Type("x"); // COM2 did not open: nothing goes out, and typing goes on
				t.Key(Keys.F1);
				// Queued early, this answer polls until the "other..." dialog opens, because no
				// earlier item in the loop shows a modal.
				Terminal.Answer(f => { f.Controls["NumTB"].Text = "57600"; return Terminal.Click(f, "Ok"); });
				string[][] items = { new[] { "Port", "COM1" }, new[] { "BPS", "1200" }, new[] { "BPS", "other..." },
					new[] { "Data Bits", "5" }, new[] { "Parity", "Odd" }, new[] { "Stop  bits", "1.5" }, new[] { "Mode", "RS232" } };
				string typed = "";
				foreach (string[] item in items)
				{
					t.Menu(item).PerformClick();
					Assert.Contains(item[1], Checked(t, item[0]));
					t.Type("x");
					typed += "x";
					// Each item reopens COM1, and each typed x must reach the board. The x typed
					// while on COM2 never goes out.
					Assert.True(Terminal.Wait(() => t.Received == typed), item[1]);
				}
				t.Send("ok\r\n");
				Assert.True(Terminal.Wait(() => t.Screen == "ok\r\n"));
			}
		}

		[Fact]
		public void ModeMenuChangesModeAndClears()
		{
			using (Terminal t = new Terminal(3))
			{
				t.Send("ab\r\n");
				Assert.True(Terminal.Wait(() => t.Screen == "ab\r\n"));
				t.Menu("Mode", "Binary").PerformClick();
				Assert.Equal(new[] { "Binary", "RS485" }, Checked(t, "Mode"));
				Assert.Equal("", t.Screen);
				t.Send("ab");
				// Binary shows each byte as two hex digits and a space, then breaks the line after
				// the delay.
				Assert.True(Terminal.Wait(() => t.Screen == "61 62 \r\n"), t.Screen);
				t.Menu("Log file", "Clear screen").PerformClick();
				Assert.Equal("", t.Screen);
			}
		}

		[Fact]
		public void NewLineDelayAndSequenceDialogsShowAndSetValues()
		{
			using (Terminal t = new Terminal(1))
			{
				string delay = null, sequence = null;
				Terminal.Answer(f => { delay = f.Controls["NumTB"].Text; f.Controls["NumTB"].Text = "1000"; return Terminal.Click(f, "Ok"); });
				t.Menu("Log file", "New Line delay...").PerformClick();
				// 50 is the ini's NewLineDelay.
				Assert.Equal("50", delay);
				t.Send("1");
				Terminal.Pump(300);
				// With a 1000 ms delay, the byte is still unshown 300 ms on; it appears with its
				// break within Wait's 5 s.
				Assert.Equal("", t.Screen);
				Assert.True(Terminal.Wait(() => t.Screen == "\"1\"\r\n"));

				Terminal.Answer(f => { sequence = f.Controls["Char1TB"].Text; f.Controls["Char1TB"].Text = "13"; f.Controls["Char2TB"].Text = "10"; return Terminal.Click(f, "Ok"); });
				t.Menu("Log file", "New line sequende...").PerformClick();
				Assert.Equal("", sequence);
				t.Send("2\r\n3");
				// With sequence 13,10, the break goes in between 0D and 0A, and no delay break
				// follows "3".
				Assert.True(Terminal.Wait(() => t.Screen == "\"1\"\r\n\"2\" 0D \r\n0A \"3\""), t.Screen);

				Terminal.Answer(f => { sequence = f.Controls["Char1TB"].Text + "," + f.Controls["Char2TB"].Text; f.Controls["Char1TB"].Text = f.Controls["Char2TB"].Text = ""; return Terminal.Click(f, "Ok"); });
				t.Menu("Log file", "New line sequende...").PerformClick();
				Assert.Equal("13,10", sequence);
				t.Send("4");
				// Once the sequence is cleared, "4" joins "3" on the same line and the delay break
				// returns.
				Assert.True(Terminal.Wait(() => t.Screen.EndsWith("\"3\"\"4\"\r\n")), t.Screen);
			}
		}

		[Fact]
		public void ClosingWritesSettingsThatTheNextStartReads()
		{
			using (Terminal t = new Terminal(3))
			{
				t.Menu("BPS", "19200").PerformClick();
				t.Menu("Parity", "None").PerformClick();
				t.Menu("Mode", "A9M2410").PerformClick();
				t.Form.Close();
				string ini = File.ReadAllText(Path.Combine(t.Folder, "EZServerCE", "EZTerm", "EZTerm.ini"));
				// DataBits and StopBits stay at the file's 7 and 2, None is written as N, and
				// A9M2410 is written as DisplayMode=4.
				Assert.Contains("BPS=19200\nParity=N\nDataBits=7\nStopBits=2\nCommsMode=RS485\nNewLineDelay=50\nDisplayMode=4\n", ini);
				using (MainForm next = new MainForm("EZTerm.ini"))
				{
					// A second form reads the written file; its menus are found by position, not
					// by text.
					Assert.Equal(new[] { "A9M2410", "RS485" }, next.Menu.MenuItems[5].MenuItems.Cast<MenuItem>().Where(i => i.Checked).Select(i => i.Text));
					Assert.True(next.Menu.MenuItems[1].MenuItems[4].Checked);
				}
			}
		}
	}
}
