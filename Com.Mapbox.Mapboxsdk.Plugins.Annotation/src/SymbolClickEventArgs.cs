/*
 * Carries the clicked Symbol and a mutable Handled flag, which the click listener returns to its
 * Java caller.
 */
using System;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
	public class SymbolClickEventArgs : EventArgs
	{
		private bool handled;
		private Symbol symbol;
		
		public bool Handled {
			get { return handled; }
			set { handled = value; }
		}	
		
		public SymbolClickEventArgs (bool handled, Symbol symbol)
		{
			this.handled = handled;
			this.symbol = symbol;
		}
		
		public Symbol Symbol
		{
			get{ return symbol;}
		}
	}
}
