/*
 * Builds a scrolling page of ten buttons, each binding its Command to the binding-context property
 * whose name matches the button's label.
 */
using System.Collections.Generic;
using Xamarin.Forms;
namespace DalleVik.Portable.Pages 
{
	public class DialogSamplePage : ContentPage
	{
		class LocalButton : Button
		{
			public LocalButton(string text, string command = null)
			{
				this.Text = text;
				// With no command path given, the label doubles as the binding path, so "Alert"
				// binds to a property named Alert.
				if (command == null) 
				{
					command = text;
				}
				this.SetBinding(Button.CommandProperty, command);
			}
		}
		public DialogSamplePage ()
		{
			var children = new List<Button> {
				new LocalButton ("ActionSheet"),
				new LocalButton ("Alert"),
				new LocalButton ("Confirm"),
				new LocalButton ("GetPhoto"),
				new LocalButton ("Login"),
				new LocalButton ("Prompt"),
				new LocalButton ("PromptSecure"),
				new LocalButton ("Toast"),
				new LocalButton ("Loading"),
				new LocalButton ("LoadingNoCancel")				
			};

			var stack = new StackLayout ();
			foreach (var b in children) {
				stack.Children.Add (b);
			}

			// Wrapping the stack lets the buttons scroll on short screens.
			this.Content = new ScrollView {
				Content = stack
			};
		}
	}
}
