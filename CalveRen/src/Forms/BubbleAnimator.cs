using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CalveRen.Forms
{
	/// <summary>
	/// Keeps the shown bubbles: stacks them upward from the lower right of the primary screen and
	/// hides each once its linger time is up, counted in ticks of 100 ms.
	/// </summary>
	public class BubbleAnimator
	{
		#region Private member fields
		private static BubbleAnimator	gInstance;

		private Dictionary<Bubble, BubbleAnimation>	mBubbles = new Dictionary<Bubble, BubbleAnimation>();
		private Timer	mTimer;
		private bool	mPaused;
		private int		mStayTime = 50;
		#endregion


		#region Properties
		public static BubbleAnimator Instance
		{
			get
			{
				if (gInstance == null)
					gInstance = new BubbleAnimator();
				return gInstance;
			}
		}

		/// <summary>
		/// Default linger time of a bubble, in ticks of 100 ms (50 is 5 seconds).
		/// </summary>
		public int StayTime
		{
			get { return mStayTime; }
			set { mStayTime = value; }
		}

		public int BubbleCount
		{
			get { return mBubbles.Count; }
		}
		#endregion


		#region Constructor
		private BubbleAnimator()
		{
			mTimer = new Timer();
			mTimer.Interval = 100;
			mTimer.Tick += new EventHandler(Timer_Tick);
		}
		#endregion


		#region Public methods
		/// <summary>
		/// Places the bubble at the lower right of the working area, above the visible bubbles.
		/// </summary>
		public void SetNextBubbleLocation(Bubble bubble)
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			int bottom = area.Bottom;
			foreach (Bubble shown in mBubbles.Keys)
			{
				if (shown != bubble && shown.Visible)
					bottom = Math.Min(bottom, shown.Top);
			}
			bubble.Location = new Point(area.Right - bubble.Width, bottom - bubble.Height);
		}

		public void RemoveBubble(Bubble bubble)
		{
			mBubbles.Remove(bubble);
		}

		public void PauseBubbles()
		{
			mPaused = true;
		}

		public void UnpauseBubbles()
		{
			mPaused = false;
		}
		#endregion


		#region Internal methods
		/// <summary>
		/// Starts the linger count of a bubble that has just become visible.
		/// </summary>
		internal void AddBubble(Bubble bubble)
		{
			if (mBubbles.ContainsKey(bubble))
				return;

			BubbleAnimation animation = new BubbleAnimation();
			animation.InitializeAnimationOnForm(bubble, -1);
			mBubbles.Add(bubble, animation);

			// The timer ticks on the thread that starts it, the one showing the bubbles.
			mTimer.Start();
		}
		#endregion


		#region Private methods
		private void Timer_Tick(object sender, EventArgs e)
		{
			if (mPaused)
				return;

			// HideBubble removes the bubble, so work on a copy. A bubble that declines to hide
			// is asked again on the next tick.
			foreach (KeyValuePair<Bubble, BubbleAnimation> entry in new List<KeyValuePair<Bubble, BubbleAnimation>>(mBubbles))
			{
				if (entry.Value.IncrementTimer())
					entry.Key.HideBubble();
			}

			if (mBubbles.Count == 0)
				mTimer.Stop();
		}
		#endregion
	}
}
