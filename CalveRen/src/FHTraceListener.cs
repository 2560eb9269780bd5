/*
 * Passes trace output on to subscribers through two events. Every Write overload ends in
 * Write(string, string), which raises event_TraceWrite. WriteLine ends in WriteLine(string,
 * string), which raises event_TraceWriteLine with a time stamp put in front of the category. When
 * an event has no subscriber, the text goes nowhere.
 */
using System;
using System.Diagnostics;

namespace CalveRen
{
	/// <summary>
	/// Trace listener that forwards trace output to its event subscribers.
	/// </summary>
	internal class FHTraceListener : TraceListener
	{

		#region Public methods

		/// <summary>
		/// ToString is called on o, so o must not be null.
		/// </summary>
		public override void Write( object o )
		{
			Write( o.ToString() , "" );
		}

		public override void Write( string message )
		{
			Write( message , "" );
		}

		public override void Write( object o , string category )
		{
			Write( o.ToString() , category );
		}

		public override void Write( string message , string category )
		{
			if( this.event_TraceWrite != null )
				this.event_TraceWrite( message , category );
		}

		public override void WriteLine( string message )
		{
			WriteLine( message , "" );
		}

		public override void WriteLine( string message , string category )
		{
			if( this.event_TraceWriteLine != null )
			{
				// The parts are not zero-padded, so 09:05:03.070 becomes "9:5:3.70", followed by
				// five spaces and then the category.
				string time = "";
				time += System.DateTime.Now.Hour.ToString() + ":";
				time += System.DateTime.Now.Minute.ToString() + ":";
				time += System.DateTime.Now.Second.ToString() + ".";
				time += System.DateTime.Now.Millisecond.ToString();
				this.event_TraceWriteLine( message , time + "     " + category );
			}
		}

		#endregion

		#region Public event

		public delegate void TraceWrite( string message , string category );
		public event TraceWrite event_TraceWrite;

		public delegate void TraceWriteLine( string message , string category );
		public event TraceWriteLine event_TraceWriteLine;

		#endregion

	}
}
