using System;
using System.Windows.Input;
using DalleVik.Portable;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Splat;

namespace DalleVik.Portable.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SportSelectorControl : ContentView, IEnableLogger
    {
        public SportSelectorControl()
        {
            InitializeComponent();
            left.BindingContext = this;
            right.BindingContext = this;
           
        }
        

        #region Svgs

        private readonly SKPath controlBody = SKPath.ParseSvgPathData("M1 9V175C1 179.418 4.58173 183 9 183H451L520 1H9C4.58173 1 1 4.58173 1 9ZM970 175V9C970 4.58172 966.418 1 962 1H520L451 183H962C966.418 183 970 179.418 970 175Z");
        private readonly SKPath offRoadPath = SKPath.ParseSvgPathData("M1 9V175C1 179.418 4.58173 183 9 183H451L520 1H9C4.58173 1 1 4.58173 1 9Z");
        private readonly SKPath snowPath = SKPath.ParseSvgPathData("M520 175V9C520 4.58172 516.418 1 512 1H70L1 183H512C516.418 183 520 179.418 520 175Z");

        private readonly SKPaint controlBodyPaint = new SKPaint()
        {
            Style = SKPaintStyle.Stroke,
            Color = ColorPalette.SportSelectorBodyFrameColor.ToSKColor(),
            StrokeWidth = 4,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };

        private readonly SKPaint offRoadPaint = new SKPaint()
        {
            Style = SKPaintStyle.StrokeAndFill,
            Color = SKColors.Transparent,
            StrokeWidth = 4,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };

        private readonly SKPaint snowPaint = new SKPaint()
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.Transparent,
            StrokeWidth = 4,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };

        #endregion

        #region Property
        public static readonly BindableProperty OffRoadCommandProperty =
            BindableProperty.Create(nameof(OffRoadCommand), typeof(ICommand), typeof(SportSelectorControl), default(ICommand), BindingMode.OneWay);

        public static readonly BindableProperty SnowCommandProperty =
            BindableProperty.Create(nameof(SnowCommand), typeof(ICommand), typeof(SportSelectorControl), default(ICommand), BindingMode.OneWay);


        public ICommand OffRoadCommand
        {
            get
            {
                var command = (ICommand)GetValue(OffRoadCommandProperty);
                return command;
            }
            set
            {
                if (Equals(OffRoadCommand, value)) return;

                SetValue(OffRoadCommandProperty, value);
                OnPropertyChanged(nameof(OffRoadCommand));
            }
        }

        public ICommand SnowCommand
        {
            get
            {
                var command = (ICommand)GetValue(SnowCommandProperty);
                return command;
            }
            set
            {
                if (Equals(SnowCommand, value)) return;

                SetValue(SnowCommandProperty, value);
                OnPropertyChanged(nameof(SnowCommand));
            }
        }

        public static readonly BindableProperty IsOffRoadSelectedProperty =
            BindableProperty.Create("IsOffRoadSelected", typeof(bool), typeof(SportSelectorControl), false, BindingMode.OneWay, propertyChanged: OffRoadPropertyChanged);

        public static readonly BindableProperty IsSnowSelectedProperty =
        BindableProperty.Create("IsSnowSelected", typeof(bool), typeof(SportSelectorControl), false, BindingMode.OneWay, propertyChanged: SnowPropertyChanged);

        public bool IsOffRoadSelected
        {
            get
            {
                return (bool)GetValue(IsOffRoadSelectedProperty);
            }
            set
            {
                if (IsOffRoadSelected == value)
                    return;
                SetValue(IsOffRoadSelectedProperty, value);
                OnPropertyChanged(nameof(IsOffRoadSelected));
            }
        }

        public bool IsSnowSelected
        {
            get
            {
                return (bool)GetValue(IsSnowSelectedProperty);
            }
            set
            {
                if (IsSnowSelected == value)
                    return;
                SetValue(IsSnowSelectedProperty, value);
                OnPropertyChanged(nameof(IsSnowSelected));
            }
        }

        private static void OffRoadPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as SportSelectorControl;

            if ((bool)oldValue != (bool)newValue && (bool)newValue != false)
            {
                control.UpdateSelectedOption(0);
            }
        }

        private static void SnowPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as SportSelectorControl;

            if ((bool)oldValue != (bool)newValue && (bool)newValue != false)
            {
                control.UpdateSelectedOption(1);
            }
        }

        private void UpdateSelectedOption(int selectedOption)
        {
            switch (selectedOption)
            {
                case 0:
                    offRoadPaint.Color = ColorPalette.SportSelectorOffRoadColor.ToSKColor();
                    leftText.TextColor = ColorPalette.White;
                    leftIcon.Source = ImageSource.FromFile("IconSportORV_On.png");
                    snowPaint.Color = SKColors.Transparent;
					rightText.TextColor = ColorPalette.SportSelectorOffRoadColor;
					rightIcon.Source = ImageSource.FromFile("IconSportSNO_Off.png");
#if DEBUG
                    this.Log().Debug("offRoad active");
#endif

                    break;
                case 1:
                    offRoadPaint.Color = SKColors.Transparent;
					leftText.TextColor = ColorPalette.SportSelectorOffRoadColor;
					leftIcon.Source = ImageSource.FromFile("IconSportORV_Off.png");
					snowPaint.Color = ColorPalette.SportSelectorOffRoadColor.ToSKColor();
			        rightText.TextColor = ColorPalette.White;
					rightIcon.Source = ImageSource.FromFile("IconSportSNO_On.png");
#if DEBUG
                    this.Log().Debug("snow active");
#endif
                    break;
            }

            try
            {
                offRoad.InvalidateSurface();
				snow.InvalidateSurface();
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Handled exception in UpdateSelectedOption - SKCanvasView.InvalidateSurface.");
            }
        }

        #endregion

        void OffRoad_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            SKRect bounds;
            offRoadPath.GetTightBounds(out bounds);

            canvas.Translate(info.Width / 2, info.Height / 2);
            canvas.Scale(info.Width / (bounds.Width + offRoadPaint.StrokeWidth),
                info.Height / (bounds.Height + offRoadPaint.StrokeWidth));
            canvas.Translate(-bounds.MidX, -bounds.MidY);
            canvas.DrawPath(offRoadPath, offRoadPaint);
        }

		void Snow_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			SKImageInfo info = e.Info;
			SKSurface surface = e.Surface;
			SKCanvas canvas = surface.Canvas;

			canvas.Clear();

			SKRect bounds;
			snowPath.GetTightBounds(out bounds);

			canvas.Translate(info.Width / 2, info.Height / 2);
			canvas.Scale(info.Width / (bounds.Width + snowPaint.StrokeWidth),
				info.Height / (bounds.Height + snowPaint.StrokeWidth));
			canvas.Translate(-bounds.MidX, -bounds.MidY);
			canvas.DrawPath(snowPath, snowPaint);
		}

		void ControlBody_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            SKRect controlBodyBounds;
            controlBody.GetTightBounds(out controlBodyBounds);

            canvas.Translate(info.Width / 2, info.Height / 2);
            canvas.Scale(info.Width / (controlBodyBounds.Width + controlBodyPaint.StrokeWidth),
                info.Height / (controlBodyBounds.Height + controlBodyPaint.StrokeWidth));
            canvas.Translate(-controlBodyBounds.MidX, -controlBodyBounds.MidY);
            canvas.DrawPath(controlBody, controlBodyPaint);
        }


    }
}
