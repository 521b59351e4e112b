/*
 * Carries the long-clicked Symbol and a Handled flag that subscribers may change; the listener
 * returns that flag.
 */
using System;

namespace Com.Mapbox.Mapboxsdk.Plugins.Annotation
{
	public class SymbolLongClickEventArgs : EventArgs
	{
		private bool handled;
		private Symbol symbol;
		
		public bool Handled {
			get { return handled; }
			set { handled = value; }
		}	
		
		public SymbolLongClickEventArgs (bool handled, Symbol symbol)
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
