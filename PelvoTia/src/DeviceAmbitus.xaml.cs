/*
 * Draws a power-flow diagram whose PV, AC, load, battery and device parts change colour,
 * visibility and blinking warnings to match a bound DeviceStates value. A change of that value
 * runs OnStatesChanged, which routes each part's state through PathStatesChanged and, when a
 * battery is present, resizes the charge bar first. A 500 ms timer takes the four current
 * directions from DeviceStates on every tick and sends small Flash elements along named paths,
 * each tracked in a per-direction queue until its storyboard ends. Ini must run after
 * InitializeComponent, because it reads the charge bar's geometry and the XAML resources that
 * every later step relies on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;

namespace PelvoTia
{
    /// <summary>
    ///     DeviceAmbitus.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceAmbitus
    {
        public static readonly DependencyProperty CanvasBgProperty =
            DependencyProperty.Register("CanvasBg", typeof (Brush), typeof (DeviceAmbitus),
                new PropertyMetadata(null));

        /// <summary>
        /// The callback runs only when the property gets a new value, so changing fields of the
        /// DeviceStates object already assigned does not refresh the diagram.
        /// </summary>
        public static readonly DependencyProperty DeviceStatesProperty =
            DependencyProperty.Register("DeviceStates", typeof (DeviceStates), typeof (DeviceAmbitus),
                new PropertyMetadata(new DeviceStates(), OnStatesChanged));

        /// <summary>
        /// Search storyboard that loops forever; SearchAni fills it once, and then it is only
        /// started and stopped, never rebuilt.
        /// </summary>
        private readonly Storyboard _serchSb = new Storyboard {RepeatBehavior = RepeatBehavior.Forever};
        /// <summary>
        /// One FIFO queue per flow direction holds the Flash elements now on the canvas, so the
        /// matching Completed handler can remove the oldest one.
        /// </summary>
        private readonly Queue<Flash> _queueELtoR = new Queue<Flash>();
        private readonly Queue<Flash> _queueNBtoT = new Queue<Flash>();
        private readonly Queue<Flash> _queueNTtoB = new Queue<Flash>();
        private readonly Queue<Flash> _queueSBtoT = new Queue<Flash>();
        private readonly Queue<Flash> _queueSTtoB = new Queue<Flash>();
        private readonly Queue<Flash> _queueWLtoR = new Queue<Flash>();

        /// <summary>
        /// Full height and Canvas.Top of SocRec as laid out in XAML, captured once in Ini so each
        /// charge level is scaled from the same baseline.
        /// </summary>
        private double _socRecHeight;
        private double _canvasTopbefor;
        private PathGeometry _searchPath;
        private Brush _pathEnableFill;
        /// <summary>
        /// Warning storyboards come from resources; each has a matching _is...Warning flag so that
        /// Begin and Stop run only on a real change of state.
        /// </summary>
        private Storyboard _pvWarningSb;
        private Storyboard _acWarningSb;
        private Storyboard _loadWarningSb;
        private Storyboard _batWarningSb;
        private Storyboard _deviceWarningSb;
        private bool _isPvWarning;
        private bool _isAcWarning;
        private bool _isLoadWarning;
        private bool _isBatWarning;
        private bool _isDeviceWarning;
        private readonly DispatcherTimer _timer;
        private bool _isSeaching;

        public DeviceAmbitus()
        {
            InitializeComponent();
            Ini();
            // Every tick starts one flash per direction, and each flash lasts one second, so about
            // two flashes per direction are in flight at once.
            _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal, OnTick,
                System.Windows.Threading.Dispatcher.CurrentDispatcher);
            // The timer runs only while the control is in the visual tree, so no flashes are added
            // to a canvas that isn't shown.
            Loaded += (s, e) => _timer.Start();
            Unloaded += (s, e) => _timer.Stop();
            
        }

        public Brush CanvasBg
        {
            get { return (Brush) GetValue(CanvasBgProperty); }
            set { SetValue(CanvasBgProperty, value); }
        }

        public DeviceStates DeviceStates
        {
            get { return (DeviceStates) GetValue(DeviceStatesProperty); }
            set { SetValue(DeviceStatesProperty, value); }
        }

        private static void OnStatesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var da = d as DeviceAmbitus;
            var ds = e.NewValue as DeviceStates;
            if (da == null || ds == null)
                return;
            // With no battery, the charge bar is left alone and only the Bat part is greyed;
            // otherwise BatRelevance picks the Bat state from the charge level.
            if (ds.BatState == States.NotHave)
            {
                da.PathStatesChanged("Bat", ds.BatState);
            }
            else
            {
                BatRelevance(ds, da);
            }
            // Unlike the battery, these four parts take their state straight from DeviceStates;
            // "device" is driven by CoreState.
            da.PathStatesChanged("Ac", ds.AcState);
            da.PathStatesChanged("Load", ds.LoadState);
            da.PathStatesChanged("Pv", ds.PvState);
            da.PathStatesChanged("device", ds.CoreState);
        }

        private static void BatRelevance(DeviceStates ds, DeviceAmbitus da)
        {
            // Soc is nullable; a value above 100 matches neither branch, so the bar and the Bat
            // state keep whatever they showed before.
            if (ds.Soc != null && ds.Soc <= 100)
            {
                // Scales the bar's height by percent. Example: stored height 80 and Soc 50 give
                // 80*50/100 = 40.
                var socRecHeight = da._socRecHeight*ds.Soc/100;
                da.SocRec.Height = socRecHeight.Value;
                // Moves the top down by the lost height so the bar's bottom edge stays put.
                // Example: stored top 20, height 80, new height 40 give top 20+80-40 = 60, bottom
                // still at 100.
                var socTop = (da._canvasTopbefor + da._socRecHeight) - socRecHeight.Value;
                da.SocRec.SetValue(Canvas.TopProperty, socTop);
                // A charge of 35 or less blinks the battery as a warning; above that it shows as
                // present.
                da.PathStatesChanged("Bat", ds.Soc <= 35 ? States.Warning : States.Have);
            }
            if (ds.Soc == null)
            {
                // Order matters here: PathStatesChanged sets the bar to green-yellow for Have, and
                // the grey fill on the next line overrides it to mark an unknown charge.
                da.SocRec.Height = 50;
                da.PathStatesChanged("Bat", States.Have);
                da.SocRec.Fill = new SolidColorBrush(Colors.Gray);
            }
        }

        private void PvWarnAniBegin()
        {
            // The flag keeps a repeated Warning from restarting the blink and from resetting the
            // orange colours while it runs.
            if (!_isPvWarning)
            {
                PvPath.Fill = new SolidColorBrush(Colors.Orange);
                PvPath.Stroke = new SolidColorBrush(Colors.Orange);
                _pvWarningSb.Begin();
                _isPvWarning = true;
            }
        }

        private void PvWarnAniStop()
        {
            // Stopping the storyboard drops its animated values; the caller sets the normal
            // colours for the new state.
            if (_isPvWarning)
            {
                _pvWarningSb.Stop();
                _isPvWarning = false;
            }
        }

        private void AcWarnAniBegin()
        {
            if (!_isAcWarning)
            {
                AcPath.Fill = new SolidColorBrush(Colors.Orange);
                AcPath.Stroke = new SolidColorBrush(Colors.Orange);
                _acWarningSb.Begin();
                _isAcWarning = true;
            }
        }

        private void AcWarnAniStop()
        {
            if (_isAcWarning)
            {
                _acWarningSb.Stop();
                _isAcWarning = false;
            }
        }

        private void LoadWarnAniBegin()
        {
            if (!_isLoadWarning)
            {
                LoadPath.Fill = new SolidColorBrush(Colors.Orange);
                LoadPath.Stroke = new SolidColorBrush(Colors.Orange);
                _loadWarningSb.Begin();
                _isLoadWarning = true;
            }
        }

        private void LoadWarnAniStop()
        {
            if (_isLoadWarning)
            {
                _loadWarningSb.Stop();
                _isLoadWarning = false;
            }
        }

        private void BatWarnAniBegin()
        {
            if (!_isBatWarning)
            {
                BatPath.Fill = new SolidColorBrush(Colors.Orange);
                BatPath.Stroke = new SolidColorBrush(Colors.Orange);
                // Besides turning the path orange, a battery warning also turns the charge bar
                // dark orange.
                SocRec.Fill = new SolidColorBrush(Colors.DarkOrange);
                _batWarningSb.Begin();
                _isBatWarning = true;
            }
        }

        private void BatWarnAniStop()
        {
            if (_isBatWarning)
            {
                _batWarningSb.Stop();
                _isBatWarning = false;
            }
        }

        private void DeviceWarnAniBegin()
        {
            // The device warning changes fills only; DevicePath keeps the stroke set by the last
            // Have or NotHave.
            if (!_isDeviceWarning)
            {
                RunPath.Fill = new SolidColorBrush(Colors.Orange);
                DevicePath.Fill = new SolidColorBrush(Colors.DarkOrange);
                _deviceWarningSb.Begin();
                _isDeviceWarning = true;
            }
        }

        private void DeviceWarnAniStop()
        {
            if (_isDeviceWarning)
            {
                _deviceWarningSb.Stop();
                _isDeviceWarning = false;
            }
        }

        private void Warning_Completed(object sender, EventArgs e)
        {
            MessageBox.Show(sender.ToString());
        }

        /// <summary>
        /// Part names match without regard to case, and a name that matches none of the five blocks
        /// changes nothing. A state outside Have, NotHave and Warning throws, naming the part in
        /// the message.
        /// </summary>
        public void PathStatesChanged(string part, States state)
        {
            if (string.Equals(part, "PV", StringComparison.OrdinalIgnoreCase))
            {
                switch (state)
                {
                    case States.Have:
                        // Have hides the "disabled" image and overlay, sets the path back to the
                        // shared enable brush and ends any running warning.
                        PvDisImg.Visibility = Visibility.Hidden;
                        PvDisRec.Visibility = Visibility.Hidden;
                        PvPath.Fill = _pathEnableFill;
                        PvPath.Stroke = _pathEnableFill;
                        PvWarnAniStop();
                        break;
                    case States.NotHave:
                        PvDisImg.Visibility = Visibility.Visible;
                        PvDisRec.Visibility = Visibility.Visible;
                        PvPath.Fill = new SolidColorBrush(Colors.DimGray);
                        PvPath.Stroke = new SolidColorBrush(Colors.DimGray);
                        PvWarnAniStop();
                        break;
                    case States.Warning:
                        // Warning only hides the disabled overlay; the orange colour comes from
                        // PvWarnAniBegin, so a repeated Warning leaves the blink as it is.
                        PvDisImg.Visibility = Visibility.Hidden;
                        PvDisRec.Visibility = Visibility.Hidden;
                        PvWarnAniBegin();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("state", state, string.Format("target part:{0}", part));
                }
            }

            if (string.Equals(part, "ac", StringComparison.OrdinalIgnoreCase))
            {
                switch (state)
                {
                    case States.Have:
                        AcDisImg.Visibility = Visibility.Hidden;
                        AcDisRec.Visibility = Visibility.Hidden;
                        AcPath.Fill = _pathEnableFill;
                        AcPath.Stroke = _pathEnableFill;
                        AcWarnAniStop();
                        break;
                    case States.NotHave:
                        AcDisImg.Visibility = Visibility.Visible;
                        AcDisRec.Visibility = Visibility.Visible;
                        AcPath.Fill = new SolidColorBrush(Colors.DimGray);
                        AcPath.Stroke = new SolidColorBrush(Colors.DimGray);
                        AcWarnAniStop();
                        break;
                    case States.Warning:
                        AcDisImg.Visibility = Visibility.Hidden;
                        AcDisRec.Visibility = Visibility.Hidden;
                        AcWarnAniBegin();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("state", state, string.Format("target part:{0}", part));
                }
            }

            if (string.Equals(part, "load", StringComparison.OrdinalIgnoreCase))
            {
                switch (state)
                {
                    case States.Have:
                        LoadDisImg.Visibility = Visibility.Hidden;
                        LoadDisRec.Visibility = Visibility.Hidden;
                        LoadPath.Fill = _pathEnableFill;
                        LoadPath.Stroke = _pathEnableFill;
                        LoadWarnAniStop();
                        break;
                    case States.NotHave:
                        LoadDisImg.Visibility = Visibility.Visible;
                        LoadDisRec.Visibility = Visibility.Visible;
                        LoadPath.Fill = new SolidColorBrush(Colors.DimGray);
                        LoadPath.Stroke = new SolidColorBrush(Colors.DimGray);
                        LoadWarnAniStop();
                        break;
                    case States.Warning:
                        LoadDisImg.Visibility = Visibility.Hidden;
                        LoadDisRec.Visibility = Visibility.Hidden;
                        LoadWarnAniBegin();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("state", state, string.Format("target part:{0}", part));
                }
            }

            if (string.Equals(part, "bat", StringComparison.OrdinalIgnoreCase))
            {
                switch (state)
                {
                    case States.Have:
                        BatDisImg.Visibility = Visibility.Hidden;
                        BatDisRec.Visibility = Visibility.Hidden;
                        // The battery uses fixed green brushes instead of the shared
                        // _pathEnableFill, and also colours the charge bar.
                        BatPath.Fill = new SolidColorBrush(Colors.LimeGreen);
                        BatPath.Stroke = new SolidColorBrush(Colors.LimeGreen);
                        SocRec.Fill = new SolidColorBrush(Colors.GreenYellow);
                        BatWarnAniStop();
                        break;
                    case States.NotHave:
                        BatDisImg.Visibility = Visibility.Visible;
                        BatDisRec.Visibility = Visibility.Visible;
                        // With no battery, fill and stroke differ (Gray and DimGray), and the
                        // charge bar turns light grey.
                        BatPath.Fill = new SolidColorBrush(Colors.Gray);
                        BatPath.Stroke = new SolidColorBrush(Colors.DimGray);
                        SocRec.Fill = new SolidColorBrush(Colors.LightGray);
                        BatWarnAniStop();
                        break;
                    case States.Warning:
                        BatDisImg.Visibility = Visibility.Hidden;
                        BatDisRec.Visibility = Visibility.Hidden;
                        BatWarnAniBegin();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("state", state, string.Format("target part:{0}", part));
                }
            }

            if (string.Equals(part, "device", StringComparison.OrdinalIgnoreCase))
            {
                switch (state)
                {
                    case States.Have:
                        // "#FF00A0C3" parses to R=0, G=160, B=195 and is drawn opaque.
                        RunPath.Fill = new SolidColorBrush(ConvertToColor("#FF00A0C3"));
                        DevicePath.Fill = null;
                        DevicePath.Stroke = new SolidColorBrush(Colors.Yellow);
                        DeviceWarnAniStop();
                        SearchAniStop();
                        break;
                    // Losing the device starts the search animation; both other states stop it, so
                    // searching shows only while the device is absent.
                    case States.NotHave:
                        RunPath.Fill = new SolidColorBrush(Colors.DimGray);
                        DevicePath.Fill = null;
                        DevicePath.Stroke = new SolidColorBrush(Colors.DimGray);
                        DeviceWarnAniStop();
                        SearchAniBegin();
                        break;
                    case States.Warning:
                        DeviceWarnAniBegin();
                        SearchAniStop();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("state", state, string.Format("target part:{0}", part));
                }
            }
        }

        /// <summary>
        /// Parses an HTML colour string with System.Drawing and rebuilds it as a WPF colour from R,
        /// G and B only, so any alpha in the string is dropped and the result is fully opaque.
        /// </summary>
        private Color ConvertToColor(string htmlcolor)
        {
            var lowerColor = ColorTranslator.FromHtml(htmlcolor);
            return Color.FromRgb(lowerColor.R, lowerColor.G, lowerColor.B);
        }

        public void CurAnimation(string orientation)
        {
            // Only names found in DeviceStates.Oriented get a flash; null, empty or unknown names
            // return before anything is added to the canvas.
            if (string.IsNullOrEmpty(orientation) || !DeviceStates.Oriented.Contains(orientation))
                return;
            var flash = new Flash
            {
                Width = 4.5,
                Height = 9,
            };
            // The flash is added to the canvas before its storyboard starts; the Completed handler
            // for its direction is the only place that takes it off again.
            MainCanvas.Children.Add(flash);
            var sb = new Storyboard();
            PathGeometry pg = null;
            // Each case pairs the path resource with the queue and Completed handler of the same
            // name; a new direction needs all three, plus an entry in Oriented.
            switch (orientation)
            {
                case "WLtoR":
                    pg = FindResource("WLtoR") as PathGeometry;
                    _queueWLtoR.Enqueue(flash);
                    sb.Completed += WLtoR_Completed;
                    break;
                case "NTtoB":
                    pg = FindResource("NTtoB") as PathGeometry;
                    _queueNTtoB.Enqueue(flash);
                    sb.Completed += NTtoB_Completed;
                    break;
                case "NBtoT":
                    pg = FindResource("NBtoT") as PathGeometry;
                    _queueNBtoT.Enqueue(flash);
                    sb.Completed += NBtoT_Completed;
                    break;
                case "ELtoR":
                    pg = FindResource("ELtoR") as PathGeometry;
                    _queueELtoR.Enqueue(flash);
                    sb.Completed += ELtoR_Completed;
                    break;
                case "STtoB":
                    pg = FindResource("STtoB") as PathGeometry;
                    _queueSTtoB.Enqueue(flash);
                    sb.Completed += STtoB_Completed;
                    break;
                case "SBtoT":
                    pg = FindResource("SBtoT") as PathGeometry;
                    _queueSBtoT.Enqueue(flash);
                    sb.Completed += SBtoT_Completed;
                    break;
            }

            // Two path animations share the same geometry and one-second duration, one driving
            // Canvas.Left from the path's X and the other Canvas.Top from its Y, so the flash
            // follows the curve.
            var animation1 = new DoubleAnimationUsingPath
            {
                PathGeometry = pg,
                Duration = TimeSpan.FromSeconds(1),
                Source = PathAnimationSource.X
            };
            Storyboard.SetTarget(animation1, flash);
            Storyboard.SetTargetProperty(animation1, new PropertyPath("(Canvas.Left)"));
            sb.Children.Add(animation1);

            var animation2 = new DoubleAnimationUsingPath
            {
                PathGeometry = pg,
                Duration = TimeSpan.FromSeconds(1),
                Source = PathAnimationSource.Y
            };
            Storyboard.SetTarget(animation2, flash);
            Storyboard.SetTargetProperty(animation2, new PropertyPath("(Canvas.Top)"));
            sb.Children.Add(animation2);

            sb.Begin();
        }

        /// <summary>
        /// All flashes on one direction run for the same one second and start in queue order, so
        /// they end in that order and Dequeue returns the flash whose storyboard just ended.
        /// </summary>
        private void WLtoR_Completed(object sender, EventArgs e)
        {
            var flash = _queueWLtoR.Dequeue();
            MainCanvas.Children.Remove(flash);
        }

        private void NTtoB_Completed(object sender, EventArgs e)
        {
            var flash = _queueNTtoB.Dequeue();
            MainCanvas.Children.Remove(flash);
        }

        private void NBtoT_Completed(object sender, EventArgs e)
        {
            var flash = _queueNBtoT.Dequeue();
            MainCanvas.Children.Remove(flash);
        }

        private void ELtoR_Completed(object sender, EventArgs e)
        {
            var flash = _queueELtoR.Dequeue();
            MainCanvas.Children.Remove(flash);
        }

        private void STtoB_Completed(object sender, EventArgs e)
        {
            var flash = _queueSTtoB.Dequeue();
            MainCanvas.Children.Remove(flash);
        }

        private void SBtoT_Completed(object sender, EventArgs e)
        {
            var flash = _queueSBtoT.Dequeue();
            MainCanvas.Children.Remove(flash);
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Flashes are started only when CurOrient holds exactly four entries; any other
            // length, or a null array, skips the whole tick.
            if (DeviceStates?.CurOrient != null && DeviceStates.CurOrient.Length == 4)
                foreach (var co in DeviceStates.CurOrient)
                {
                    CurAnimation(co);
                }
        }

        /// <summary>
        /// Fills the shared search storyboard once. The ball follows the "Serch" path in one
        /// second, while the text fades in over one second and back out over another because of
        /// AutoReverse. The repeat cycle spans the longest child, so each loop lasts two seconds,
        /// with the ball held at the path's end for the second half.
        /// </summary>
        private void SearchAni()
        {
            var animation1 = new DoubleAnimationUsingPath
            {
                PathGeometry = _searchPath,
                Duration = TimeSpan.FromSeconds(1),
                Source = PathAnimationSource.X
            };
            Storyboard.SetTarget(animation1, SerchBall);
            Storyboard.SetTargetProperty(animation1, new PropertyPath("(Canvas.Left)"));
            _serchSb.Children.Add(animation1);

            var animation2 = new DoubleAnimationUsingPath
            {
                PathGeometry = _searchPath,
                Duration = TimeSpan.FromSeconds(1),
                Source = PathAnimationSource.Y
            };
            Storyboard.SetTarget(animation2, SerchBall);
            Storyboard.SetTargetProperty(animation2, new PropertyPath("(Canvas.Top)"));
            _serchSb.Children.Add(animation2);

            var animation3 = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(animation3, SerchTb);
            Storyboard.SetTargetProperty(animation3, new PropertyPath("(UIElement.Opacity)"));
            // Only an end value is given, so the opacity runs from the text's current opacity up
            // to 1.
            var keyFrame = new EasingDoubleKeyFrame(1, TimeSpan.FromSeconds(1));
            animation3.AutoReverse = true;
            animation3.KeyFrames = new DoubleKeyFrameCollection { keyFrame };
            _serchSb.Children.Add(animation3);
        }

        private void SearchAniBegin()
        {
            // The flag keeps Begin from restarting the loop when NotHave arrives while searching
            // is already shown.
            if (!_isSeaching)
            {
                SerchBall.Visibility = Visibility.Visible;
                _serchSb.Begin();
                _isSeaching = true;
            }
        }

        private void SearchAniStop()
        {
            if (_isSeaching)
            {
                // The ball is hidden as well as stopped, since stopping only drops the animated
                // position and leaves the ball visible.
                SerchBall.Visibility = Visibility.Hidden;
                _serchSb.Stop();
                _isSeaching = false;
            }
        }

        private void Ini()
        {
            // Needs SocRec's XAML layout, which exists only after InitializeComponent.
            // BatRelevance scales every later charge level from these two values.
            _socRecHeight = SocRec.Height;
            _canvasTopbefor = (double)SocRec.GetValue(Canvas.TopProperty);
            // FindResource throws when a key is missing, and the `as` cast yields null when a
            // resource has the wrong type; the warning storyboards and brushes below are used
            // without null checks.
            _pathEnableFill = FindResource("PathEnableFill") as Brush;
            _pvWarningSb = FindResource("PvWarning") as Storyboard;
            _acWarningSb = FindResource("AcWarning") as Storyboard;
            _loadWarningSb = FindResource("LoadWarning") as Storyboard;
            _batWarningSb = FindResource("BatWarning") as Storyboard;
            _deviceWarningSb = FindResource("CoreWarning") as Storyboard;
            _searchPath = FindResource("Serch") as PathGeometry;
            // Building and starting the search here makes the control show "searching" from the
            // start, until a DeviceStates value reports the device as Have or Warning.
            SearchAni();
            SearchAniBegin();
        }
    }
}
