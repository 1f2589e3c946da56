/*
 * Stacks a policy document above an acceptance bar made of a divider, a status label and an Accept
 * button. Refresh looks up whether the current account has already accepted the policy for the
 * tile. If it has not, the button stays disabled until the content view reports a scroll to the
 * bottom, and a click records acceptance and navigates back. The ITileView members mostly forward
 * to the inner ContentView, and pull-to-refresh is always reported off.
 */
using Xamarin.Forms;

namespace GalreBex
{
    public class PolicyView : StackLayout, ITileView, IHybridWebViewContainer
    {
        /// <summary>
        /// Holds the policy text itself. DisplayedTile, Bounces, LoadTask and WebView all forward
        /// to it, so it must exist before any of them is read.
        /// </summary>
        private ContentView ContentWebView;
        /// <summary>
        /// Null when the current account has not accepted this tile's policy; each Refresh sets it
        /// again.
        /// </summary>
        private PolicyAcceptance policyAcceptance = null;
        /// <summary>
        /// Kept so the next Refresh can detach the previous click handler before attaching a new
        /// one.
        /// </summary>
        private System.EventHandler acceptHandler;
        private BoxView divider = new BoxView()
        {
            BackgroundColor = App.model.Colors.DefaultInactive,
            HeightRequest = 1,
            Margin = 0
        };
        private Label acceptanceLabel = new Label()
        {
            TextColor = App.model.Colors.DefaultText,
            FontFamily = AppSettings.defaultTextFont,
            BackgroundColor = App.model.Colors.DefaultBackground,
            FontSize = 14,
            HeightRequest = 70,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(15, 0)
        };
        /// <summary>
        /// Starts disabled and grey; only the scroll-to-bottom handler enables it.
        /// </summary>
        private Button acceptButton = new Button()
        {
            HeightRequest = 60,
            IsEnabled = false,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = App.model.Colors.DefaultInactive,
            TextColor = App.model.Colors.ButtonPositiveText,
            Text = "Accept",
            CornerRadius = 0,
            BorderWidth = 0,
            FontFamily = AppSettings.defaultFont
        };

        public string TileAction 
        { 
            get 
            { 
                return "LINKTOPOLICY"; 
            }
        }

        public HybridWebView WebView
        {
            get
            {
                return this.ContentWebView;
            }
        }

        public System.Threading.Tasks.Task LoadTask
        {
            get 
            { 
                return ContentWebView.LoadTask; 
            }
        }

        public string DisplayTitle
        {
            get
            {
                return DisplayedTile.DisplayTitle;
            }
        }

        public bool ShowFavouriteTool
        {
            get
            {
                return DisplayedTile.enableFavouriteTool;
            }
        }

        public bool ShowNavBar
        {
            get
            {
                return DisplayedTile.enableNavBar;
            }
        }

        public bool RefreshEnabled
        {
            get
            {
                return false;
            }
        }

        public Tile DisplayedTile
        {
            get 
            { 
                return ContentWebView.DisplayedTile; 
            }
            set 
            { 
                ContentWebView.DisplayedTile = value; 
            }
        }

        public bool Bounces
        {
            get 
            { 
                return ContentWebView.Bounces; 
            }
            set 
            { 
                ContentWebView.Bounces = value; 
            }
        }

        /// <summary>
        /// ContentWebView is created before Refresh because Refresh subscribes to its scroll event
        /// and forwards the load to it. The children are then stacked top to bottom as policy,
        /// divider, label and button.
        /// </summary>
        public PolicyView(Tile tile)
        {
            ContentWebView = new ContentView(tile);
            Refresh(tile);
            Spacing = 0;
            Orientation = StackOrientation.Vertical;
            BackgroundColor = App.model.Colors.DefaultBackground;
            Children.Add(ContentWebView);
            Children.Add(divider);
            Children.Add(acceptanceLabel);
            Children.Add(acceptButton);
        }

        public System.Threading.Tasks.Task Refresh(Tile newTile)
        {
            // The acceptance stored for this tile decides which label text and which handlers
            // apply below.
            policyAcceptance = Authentication.CurrentAccount.AcceptedPolicies.GetPolicyAcceptanceForTile(newTile);
            if (policyAcceptance == null)
            {
                acceptanceLabel.Text = "↓ Scroll to bottom to accept ↓";
                // One handler at a time, so Accept runs once however often the view refreshes.
                acceptButton.Clicked -= acceptHandler;
                // A click shows the pressed colour for 100 ms and then restores it. It then
                // records acceptance for newTile, waits 50 ms more and navigates back, so a press
                // takes about 150 ms before the page is left.
                acceptHandler = async (object sender, System.EventArgs e) => {
                    acceptButton.BackgroundColor = App.model.Colors.ButtonPositivePressed;
                    await System.Threading.Tasks.Task.Delay(100);
                    acceptButton.BackgroundColor = App.model.Colors.ButtonPositive;
                    Authentication.CurrentAccount.AcceptedPolicies.AcceptPolicyTile(newTile);
                    await System.Threading.Tasks.Task.Delay(50);
                    NavHelper.GoBack();
                };
                acceptButton.Clicked += acceptHandler;
                // Declared as null first so the lambda can refer to itself and unsubscribe after
                // the first bottom-of-scroll event; later scrolls leave the enabled button alone.
                System.EventHandler<ScrolledEventArgs> scrollToBottomHandler = null;
                scrollToBottomHandler = (object sender, ScrolledEventArgs e) =>
                {
                    acceptanceLabel.Text = "By clicking Accept, you are agreeing to all terms and conditions set out in the above policy agreement.";
                    acceptButton.BackgroundColor = App.model.Colors.ButtonPositive;
                    acceptButton.IsEnabled = true;
                    ContentWebView.ScrolledToBottom -= scrollToBottomHandler;
                };
                ContentWebView.ScrolledToBottom += scrollToBottomHandler;
            }
            else
            {
                // When the policy is already accepted, the label shows the stored creation time of
                // the acceptance as a readable date, and no new handlers are attached.
                acceptanceLabel.Text = "The above policy was accepted on " + DateUtil.ToPrettyDate(DateUtil.ToDateTime(policyAcceptance.dateTimeCreated));
            }
            // The content view does the actual reload, and its task is returned for the caller to
            // await.
            return ContentWebView.Refresh(newTile);
        }
    }
}
