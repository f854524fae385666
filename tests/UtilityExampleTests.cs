/*
 * Runs the ExampleUtility program as a child process, types one line into it, and checks the
 * printed pool trace and that the line comes back decrypted.
 */
using System.Diagnostics;
using NUnit.Framework;
using static OneBitClicker.Tests.Example;

namespace OneBitClicker.Tests
{
	public class UtilityExampleTests
	{
		[Test]
		public void TheExampleShowsThePoolsCallsAndDecryptsTheLineItEncrypted()
		{
			using (Process example = Start("ExampleUtility", null, new string[0]))
			{
				example.StandardInput.WriteLine("a line to keep");
				// Reading to the end before WaitForExit keeps the child from blocking on a full
				// output pipe.
				string output = example.StandardOutput.ReadToEnd();
				example.WaitForExit();

				Assert.That(output, Does.Contain("  Init Ball(1), active: False\n  Init Ball(0), active: False\n  Init Ball(2), active: False\nGet 3 times: stored 0 [], in use 3 [Ball(2), Ball(0), Ball(1)]"));
				Assert.That(output, Does.Contain("StoreAll: stored 3 [Ball(1), Ball(2), Ball(0)], in use 0 []"));
				Assert.That(output, Does.Contain("Destroy(balls pool): True, manager[\"balls\"] is null: True"));
				Assert.That(output, Does.Contain("decrypted: a line to keep"));
			}
		}
	}
}
