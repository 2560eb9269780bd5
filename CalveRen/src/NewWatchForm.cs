/*
 * Dialog for editing a watch item. Three radio buttons and a pattern text box write
 * IncludeFilePatterns and AskMeAsIGoPrompt on the watch passed in. A property grid bound to the
 * same object starts hidden, and the Advanced button shows or hides it. Changes made in the grid
 * are copied back to the radios and text box. haltEvents wraps every handler, so a control one
 * handler sets cannot start another handler that would overwrite the watch again.
 */
using System;
using System.Windows;
using System.Windows.Forms;


namespace CalveRen
{
	public partial class NewWatchForm : Form
	{
		private ZalriNix.WatchItem mWatch;
		/// <summary>
		/// True only while a handler is running. Checking a radio from code raises CheckedChanged,
		/// and this flag makes that nested call do nothing.
		/// </summary>
		private Boolean haltEvents;
		private int DefaultPropertiesHeight;


		public NewWatchForm( string watchFullName, ZalriNix.WatchItem watch )
		{
			InitializeComponent();

			this.mWatch = watch;
			this.WatchAssetTextBox.Text = watchFullName;

			// The grid height is taken before the form shrinks, and Advanced adds or removes
			// exactly this amount, so the form size stays in step with the grid's visibility.
			this.DefaultPropertiesHeight = this.WatchPropertyGrid.Height;
			this.Height -= DefaultPropertiesHeight;

			WatchPropertyGrid.SelectedObject = watch;
			WatchPropertyGrid.Visible = false;

			WatchPropertyGrid.SelectedGridItemChanged += WatchPropertyGrid_SelectedGridItemChanged;
			// Edited values and row changes both go to one sync handler.
			WatchPropertyGrid.PropertyValueChanged += WatchPropertyGrid_SelectedGridItemChanged;
		}

		/// <summary>
		/// Syncs the radio buttons back from edits made in the grid, when a value is changed or
		/// another row is selected. With no prompt and an empty pattern list, no button is changed.
		/// </summary>
		private void WatchPropertyGrid_SelectedGridItemChanged( object sender, EventArgs e )
		{
			if( haltEvents == false )
			{
				haltEvents = true;

				// A prompt setting wins over the patterns. "*.*" is treated as Watch Everything,
				// and only other non-empty text is treated as a pattern.
				if( this.mWatch.AskMeAsIGoPrompt )
				{
					this.WatchLearningRadioButton.Checked = true;
				}
				else
				{
					if( this.mWatch.IncludeFilePatterns == "*.*" )
					{
						this.WatchEverythingRadioButton.Checked = true;
					}
					else if( this.mWatch.IncludeFilePatterns.Length > 0 )
					{
						this.WatchPatternRadioButton.Checked = true;
					}
				}

				// This runs in every branch. Because haltEvents is still set, the TextChanged it
				// raises does not write the text back to the watch.
				this.WatchPatternTextBox.Text = this.mWatch.IncludeFilePatterns;

				haltEvents = false;
			}
		}


		private void WatchAdvancedButton_Click( object sender, EventArgs e )
		{
			if( this.WatchPropertyGrid.Visible == false )
			{
				this.WatchPropertyGrid.Visible = true;
				this.Height += DefaultPropertiesHeight;
			}
			else
			{
				this.WatchPropertyGrid.Visible = false;
				this.Height -= DefaultPropertiesHeight;
			}
		}


		/// <summary>
		/// The designer gives this button DialogResult OK, so closing here returns OK to the
		/// caller.
		/// </summary>
		private void WatchOkButton_Click( object sender, EventArgs e )
		{
			this.Close();
		}

		private void WatchEverythingRadioButton_CheckedChanged( object sender, EventArgs e )
		{
			if( this.haltEvents == false )
			{
				haltEvents = true;

				if( this.WatchEverythingRadioButton.Checked )
				{
					this.mWatch.IncludeFilePatterns = "*.*";
					this.mWatch.AskMeAsIGoPrompt = false;
					this.WatchPropertyGrid.Refresh();
				}

				haltEvents = false;
			}
		}

		private void WatchPatternRadioButton_CheckedChanged( object sender, EventArgs e )
		{
			if( this.haltEvents == false )
			{
				haltEvents = true;

				if( this.WatchPatternRadioButton.Checked == true )
				{
					// The text box is copied as it is, so an empty box leaves an empty pattern
					// list.
					this.mWatch.IncludeFilePatterns = this.WatchPatternTextBox.Text;
					this.mWatch.AskMeAsIGoPrompt = false;
					this.WatchPropertyGrid.Refresh();
				}

				haltEvents = false;
			}
		}

		private void WatchLearningRadioButton_CheckedChanged( object sender, EventArgs e )
		{
			if( this.haltEvents == false )
			{
				haltEvents = true;

				if( this.WatchLearningRadioButton.Checked == true )
				{
					// Learning mode clears the patterns so that each file is asked about on its
					// own.
					this.mWatch.IncludeFilePatterns = "";
					this.mWatch.AskMeAsIGoPrompt = true;
					this.WatchPropertyGrid.Refresh();
				}

				haltEvents = false;
			}
		}

		private void WatchPatternTextBox_TextChanged( object sender, EventArgs e )
		{
			if( haltEvents == false )
			{
				haltEvents = true;

				// Typed text is written to the patterns whichever radio is checked.
				mWatch.IncludeFilePatterns = WatchPatternTextBox.Text;
				WatchPropertyGrid.Refresh();

				haltEvents = false;
			}
		}

	}
}
