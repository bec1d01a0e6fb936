/*
 * Checks two rules directly: the TCP/IP dialog's address check, using a TCPIP built without the
 * main form, and line breaking on a four-byte new-line sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EZTerm.Tests
{
	/// <summary>The rules under the jobs that the job tests do not take.</summary>
	public class RuleTests
	{
		[Fact]
		public void AddressCheckRefusesEachMalformedAddressInItsBox()
		{
			// Each pair is a box and a malformed value: too few or too many parts, 256, an empty
			// part, a letter, a number past int range, an empty box, a negative value, or a
			// trailing dot.
			string[][] bad = { new[] { "IpAddressTB", "192.0.2" }, new[] { "IpAddressTB", "192.0.2.256" },
				new[] { "IpAddressTB", "192..2.1" }, new[] { "IpAddressTB", "a.0.2.1" }, new[] { "IpAddressTB", "99999999999.0.2.1" },
				new[] { "DNSTB", "" }, new[] { "ServerIPTB", "-1.0.2.1" }, new[] { "NetMaskTB", "255.255.255." },
				new[] { "IpAddressTB", "192.0.2.1.5" }, new[] { "ServerIPTB", "192.0.2.1." } };
			List<string> refused = new List<string>();
			using (TCPIP dialog = new TCPIP("192.0.2.10", "255.255.255.0", "192.0.2.53", "192.0.2.1", "0"))
			{
				Terminal.Answer(f =>
				{
					foreach (string[] box in bad)
					{
						string good = f.Controls[box[0]].Text;
						f.Controls[box[0]].Text = box[1];
						Terminal.Answer(m => m != f && Terminal.Click(m, "OK"));
						Terminal.Click(f, "Save");
						// A refused Save leaves the dialog open with focus on the offending box;
						// that box name is recorded before the good value is restored.
						refused.Add(f.Visible ? f.ActiveControl.Name : "closed");
						f.Controls[box[0]].Text = good;
					}
					// The range ends 0 and 255 must be accepted, closing the dialog with OK.
					f.Controls["IpAddressTB"].Text = "0.0.0.0";
					f.Controls["NetMaskTB"].Text = "255.255.255.255";
					return Terminal.Click(f, "Save");
				});
				Assert.Equal(DialogResult.OK, dialog.ShowDialog());
				Assert.Equal(bad.Select(b => b[0]), refused);
				Assert.Equal("0.0.0.0 255.255.255.255 0", dialog._IPAddress + " " + dialog._subNetMask + " " + dialog._DHCP);
			}
		}

		[Fact]
		public void SequenceBreaksOnlyOnAllFourBytes()
		{
			using (Terminal t = new Terminal(1))
			{
				Terminal.Answer(f =>
				{
					for (int i = 1; i <= 4; i++)
					{
						f.Controls["Char" + i + "TB"].Text = i.ToString();
					}
					return Terminal.Click(f, "Ok");
				});
				t.Menu("Log file", "New line sequende...").PerformClick();
				t.Send("\x01\x02\x03\x05\x01\x02\x03\x04\x06");
				// 01 02 03 followed by 05 matches only three bytes, so no break. The full 01 02 03
				// 04 breaks before 04 is shown.
				Assert.True(Terminal.Wait(() => t.Screen == "01 02 03 05 01 02 03 \r\n04 06 "), t.Screen);
			}
		}
	}
}
