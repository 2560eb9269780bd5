/*
 * Counts how long a bubble form stays up, and pauses all bubbles while the mouse is over it.
 * InitializeAnimationOnForm sets the stay count, makes sure the form is on screen, and hooks mouse
 * enter and leave on the form and every control inside it. After that, the caller calls
 * IncrementTimer on each tick until it returns true. Enter and leave go to the shared
 * BubbleAnimator.Instance, so one hovered bubble pauses the others too.
 */
using System;
using System.Windows.Forms;

namespace CalveRen.Forms
{
	#region Event Bubble forms

	public class BubbleAnimation
	{

		#region Properties
		/// <summary>
		/// The value is divided by 100 with integer truncation, so 2500 gives 25 ticks and anything
		/// below 100 gives 0, which makes the next IncrementTimer return true. The tick count also
		/// starts again from zero.
		/// </summary>
		public int SetLingerTime
		{	set
			{
				mStayTime = value / 100;
				mTimer = 0;
			}
		}
		#endregion


		#region Private properties
		private int mStayTime = 50;
		#endregion


		#region Public member methods

		/// <summary>
		/// Once the count reaches mStayTime, this returns true, and it keeps returning true because
		/// the count is never reset here.
		/// </summary>
		public bool IncrementTimer()
		{
			++mTimer;
			if( mTimer >= mStayTime )
				return true;
			return false;
		}

		#endregion


		#region Private member fields
		private Form			mTargetForm;
		private int				mTimer;
		#endregion


		#region Constructor
		public BubbleAnimation()
		{
		}
		#endregion


		#region Public methods
		/// <summary>
		/// -1 means use the animator's shared StayTime. Any other value is used as the tick count
		/// directly, not divided by 100 as SetLingerTime does. mTimer is not reset, and the method
		/// returns true in every case.
		/// </summary>
		public bool InitializeAnimationOnForm(Form targetForm, int stayTime)
		{
			if (stayTime == -1)
				this.mStayTime = BubbleAnimator.Instance.StayTime;
			else
				this.mStayTime = stayTime;

			Bubble.EnsureOnScreen(targetForm);

			mTargetForm = targetForm;
			AddMouseEventHandlers(targetForm, new System.EventHandler(this.RevisionBubble_MouseEnter), new System.EventHandler(this.RevisionBubble_MouseLeave));

			return true;
		}
		#endregion


		#region Mouse event methods
		/// <summary>
		/// Handlers are attached through the whole child tree, so the pause starts when the pointer
		/// is over any child as well as the bare form.
		/// </summary>
		public void AddMouseEventHandlers(Control control, EventHandler mouseEnter, EventHandler mouseLeave)
		{
			if (control != null)
			{
				control.MouseEnter += new System.EventHandler(mouseEnter);
				control.MouseLeave += new System.EventHandler(mouseLeave);

				if (control.HasChildren)
					foreach (Control child in control.Controls)
						AddMouseEventHandlers(child, mouseEnter, mouseLeave);
			}
		}

		private void RevisionBubble_MouseEnter(object sender, System.EventArgs e)
		{
			if (mTargetForm != null)
				mTargetForm.Activate();
			BubbleAnimator.Instance.PauseBubbles();
		}

		private void RevisionBubble_MouseLeave(object sender, System.EventArgs e)
		{
			BubbleAnimator.Instance.UnpauseBubbles();
		}
		#endregion
	}

	#endregion
}
