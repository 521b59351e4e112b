/*
 * A BoxView with a transparent background that carries a gradient direction and two colors. Each
 * setter stores its value and raises PropertyChanged only when the value actually differs.
 * Direction defaults to top-to-bottom, while both colors start as default(Color) until set.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DalleVik.Portable.Controls
{
	public class Gradient : BoxView
	{
		public Gradient(GradientDirection direction = GradientDirection.TopToBottom)
		{
			Direction = direction;
			BackgroundColor = Color.Transparent;
		}

		private GradientDirection _direction;
		public GradientDirection Direction
		{
			get
			{
				return _direction;
			}
			set
			{
				if (_direction == value)
					return;

				_direction = value;
				OnPropertyChanged(nameof(Direction));
			}
		}

		private Color _startColor;
		public Color StartColor
		{
			get
			{
				return _startColor;
			}
			set
			{
				if (_startColor == value)
					return;

				_startColor = value;
				OnPropertyChanged(nameof(StartColor));
			}
		}

		private Color _endColor;
		public Color EndColor
		{
			get
			{
				return _endColor;
			}
			set
			{
				if (_endColor == value)
					return;

				_endColor = value;
				OnPropertyChanged(nameof(EndColor));
			}
		}
	}
}
