/*
 * Checks that calls on a wrapper whose handle was never created throw, as no control exists yet.
 */
using System.Windows.Forms;
using AxBeldeBex;
using Xunit;

public class GuardTests
{
	[Fact]
	public void CallsBeforeTheControlIsCreatedThrow()
	{
		var ax = new AxDalvoNix();
		Assert.Throws<AxHost.InvalidActiveXStateException>(() => ax.GetVersion());
		Assert.Throws<AxHost.InvalidActiveXStateException>(() => ax.AttachSign("CN=x", "text"));
	}
}
