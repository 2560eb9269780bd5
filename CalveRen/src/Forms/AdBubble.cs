/*
 * Shows a borderless, topmost window that hosts a web page as one of the animated bubbles, gated
 * by how many days have passed since install. GetAdBubble keeps one shared instance: the first
 * qualifying call only creates it so its page can load, and later calls position and show it once
 * the page has come from the expected domain. Hiding posts to the form's thread, clears the shared
 * instance and at once asks for a new one, so the next page preloads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalveRen.Forms
{
	public class AdBubble : Bubble
	{
		public const int AdBubbleWidth = 468;
		public const int AdBubbleHeight = 60;
		public const int AdBubbleDuration = 1000;

		private const string AdBubbleWebAddressSyvoto = "http://www.adbubbles.example/filehamster_ad_bubble/";

		private const string AdBubbleWebAddressGeneric = "http://www.adbubbles.example/adbubble/";

		private const int DaysBeforeShowingAnyAds = 0;
		private const int DaysOfExclusiveFileHamsterAds = 14;
		private const int DaysBeforeMonetizingAds = 30;

		private static AdBubble gAdBubble;

		private System.ComponentModel.IContainer components;
		private WebBrowser webBrowser1;

		/// <summary>
		/// Ad Bubble constructor
		/// </summary>
		internal AdBubble()
		{
			InitializeComponent();

			ClientSize = new Size(AdBubbleWidth, AdBubbleHeight);

			BubbleAnimator.Instance.SetNextBubbleLocation(this);

			// Check to see if we're monetizing by now
			if (RampAdFrequency(DaysOfExclusiveFileHamsterAds, DaysBeforeMonetizingAds))
			{
				webBrowser1.Navigate(AdBubbleWebAddressGeneric);
			}
			else
			{
				webBrowser1.Navigate(AdBubbleWebAddressSyvoto);
			}
		}

		internal static AdBubble GetAdBubble()
		{
			// Returns null when the ramp check fails, when no instance exists yet (a new one
			// starts loading instead), or when the page is busy, missing or from another domain;
			// any exception while reading the document also gives null.
			if (RampAdFrequency(DaysBeforeShowingAnyAds, DaysOfExclusiveFileHamsterAds))
			{
				// We either have an ad bubble hanging around to re-use... or we don't

				if (gAdBubble != null)
				{
					if (gAdBubble.webBrowser1.IsBusy != true)
					{
						try
						{
							if ((gAdBubble.webBrowser1.Document != null) &&
								 (gAdBubble.webBrowser1.Document.Domain.Contains("www.adbubbles.example")))
							{
								BubbleAnimator.Instance.SetNextBubbleLocation(gAdBubble);
								gAdBubble.Visible = true;
								return gAdBubble;
							}
						}
						catch
						{
						}
					}
				}
				else
				{
					gAdBubble = new AdBubble();
				}
			}

			return null;
		}

		/// <summary>
		/// Returns false before startDayCount days, and true from rampDayCount days on. In between,
		/// it is true when elapsed days exceed a random integer below rampDayCount. For example, at
		/// 7 of 14 days, draws 0 to 6 pass, about half.
		/// </summary>
		private static bool RampAdFrequency(int startDayCount, int rampDayCount)
		{
			bool rampedForNow = false;

			CalveRen main = Application.OpenForms[0] as CalveRen;
			if (main != null)
			{
				TimeSpan span = DateTime.Now - main.InstallDate;
				if (span.TotalDays >= startDayCount)
				{
					if (span.TotalDays < rampDayCount)
					{
						Random r = new Random();
						if (span.TotalDays > r.Next(rampDayCount))
						{
							rampedForNow = true;
						}
					}
					else
					{
						rampedForNow = true;
					}
				}
			}

			return rampedForNow;
		}

		public override void ShowBubble()
		{
			base.Show();
		}

		internal override bool HideBubble()
		{
			bool hidden = false;
			// Hides only when the animator reports exactly one bubble, and only once a handle
			// exists for BeginInvoke.
			if (BubbleAnimator.Instance.BubbleCount == 1)
			{
				if (IsHandleCreated)
				{
					BeginInvoke(new MethodInvoker(HideBubble_Worker));
					hidden = true;
				}
			}

			return hidden;
		}

		internal void HideBubble_Worker()
		{
			Visible = false;
			BubbleAnimator.Instance.RemoveBubble(this);
			gAdBubble = null;
			GetAdBubble();
		}

		private void AdBubble_VisibleChanged(object sender, EventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.webBrowser1 = new WebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser1
			// 
			this.webBrowser1.AllowNavigation = false;
			this.webBrowser1.AllowWebBrowserDrop = false;
			this.webBrowser1.Dock = DockStyle.Fill;
			this.webBrowser1.Location = new Point(0, 0);
			this.webBrowser1.MinimumSize = new Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.ScrollBarsEnabled = false;
			this.webBrowser1.Size = new Size(240, AdBubbleHeight);
			this.webBrowser1.TabIndex = 0;
			this.webBrowser1.TabStop = false;
			// 
			// AdBubble
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(240, AdBubbleHeight);
			this.ControlBox = false;
			this.Controls.Add(this.webBrowser1);
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdBubble";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "AdBubble";
			this.TopMost = true;
			this.VisibleChanged += new EventHandler(this.AdBubble_VisibleChanged);
			this.ResumeLayout(false);
		}
	}
}
