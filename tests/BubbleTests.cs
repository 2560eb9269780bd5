/*
 * Tests the revision bubbles through the shared BubbleAnimator singleton. Each test shows real
 * Bubble forms and pumps the message loop so the animator's timer can run, then checks placement,
 * the bubble count and disposal. The constructor shortens StayTime for every test. Dispose
 * unpauses and sets StayTime back to 50, so a paused or shortened animator never carries over into
 * the next test.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CalveRen.Forms;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Revision bubbles: stacking, linger time and pause.
	/// </summary>
	public class BubbleTests : IDisposable
	{
		public BubbleTests()
		{
			// Half a second, in ticks of 100 ms.
			BubbleAnimator.Instance.StayTime = 5;
		}

		public void Dispose()
		{
			BubbleAnimator.Instance.UnpauseBubbles();
			BubbleAnimator.Instance.StayTime = 50;
		}

		/// <summary>
		/// Pumps messages for the given time, or until the condition holds.
		/// </summary>
		private static void Pump(int milliseconds, Func<bool> until)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// The loop ends at whichever comes first, the time limit or the condition.
			// Application.DoEvents lets the animator's timer ticks run on this thread between the
			// short sleeps.
			while (watch.ElapsedMilliseconds < milliseconds && !until())
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		[Fact]
		public void TwoBubbles_StackUpwardAndCloseAfterTheirLingerTime()
		{
			Bubble first = new Bubble("First", "first revision");
			first.ShowBubble();
			Bubble second = new Bubble("Second", "second revision");
			second.ShowBubble();

			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			Assert.Equal(area.Right, first.Right);
			Assert.Equal(area.Bottom, first.Bottom);
			Assert.Equal(first.Right, second.Right);
			// The second bubble stacks directly above the first, so its bottom edge equals the
			// first one's top edge.
			Assert.Equal(first.Top, second.Bottom);
			Assert.Equal(2, BubbleAnimator.Instance.BubbleCount);

			Pump(5000, () => first.IsDisposed && second.IsDisposed);
			Assert.True(first.IsDisposed);
			Assert.True(second.IsDisposed);
			Assert.Equal(0, BubbleAnimator.Instance.BubbleCount);
		}

		[Fact]
		public void PausedBubbles_StayUntilUnpaused()
		{
			Bubble bubble = new Bubble("Paused", "paused revision");
			bubble.ShowBubble();
			BubbleAnimator.Instance.PauseBubbles();

			// The condition is always false, so this pumps the full 1500 ms. That is three times
			// the 500 ms StayTime, long enough that a running linger timer would have closed the
			// bubble.
			Pump(1500, () => false);
			Assert.True(bubble.Visible);

			BubbleAnimator.Instance.UnpauseBubbles();
			Pump(5000, () => bubble.IsDisposed);
			Assert.True(bubble.IsDisposed);
		}
	}
}
