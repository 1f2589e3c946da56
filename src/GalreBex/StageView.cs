/*
 * Renders a stage as HTML from a Razor template and loads it into the hybrid web view. The stage
 * is the tile's linked stage, or else the model's stage with ID 0. Each render also schedules
 * one-shot timers at its child tiles' availability start and end times, so the page re-renders
 * itself when a tile becomes available or expires. Refresh rebuilds the model, the HTML and the
 * timers together.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalreBex
{
    public class StageView : HybridWebView, ITileView, IHybridWebViewContainer
    {
        /// <summary>
        /// Keyed by the raw date string of a child tile's start or end date; each entry fires once.
        /// </summary>
        private Dictionary<string, System.Threading.Timer> UpdateTimers;

        RazorModel Model;
        StageStyle style;
        Stage stage;

        public HybridWebView WebView
        {
            get
            {
                return this;
            }
        }
        public string TileAction 
        { 
            get 
            { 
                return "LINKTOSTAGE"; 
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
                return DisplayedTile.enablePullToRefresh;
            }
        }

        public StageView(Tile tile)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            Margin = new Thickness(0, 0, 0, 0);

            DisplayedTile = tile;
            this.Refresh(tile);
        }

        public Task Refresh(Tile newTile)
        {
            stage = newTile.LinkedStage ?? App.model.Stages.GetObjectByID(0);
            style = stage.StageStyle;

            // A fresh model is built for each render. Timer callbacks read Model.tile when they
            // fire, so they re-render the tile from the latest Refresh.
            Model = new RazorModel(newTile);
            DisplayedTile = newTile;

            var view = new GalreBex.ViewModels.CSHTML.StageView() { Model = Model };
            string html = view.GenerateString();
            
            // Timers are rebuilt from the stage resolved above, so stage must be set before this
            // call.
            StartUpdateTimers();

            Uri = html;
            return LoadTask;
        }

        private void StartUpdateTimers()
        {
            // The last render's timers stop, so only this render's boundaries refresh the stage.
            if (UpdateTimers != null)
                foreach (var timer in UpdateTimers.Values)
                    timer.Dispose();
            UpdateTimers = new Dictionary<string, System.Threading.Timer>();
            foreach (var tile in stage.ChildTiles)
            {
                TryAddUpdateTimer(tile, tile.availableStartDate);
                TryAddUpdateTimer(tile, tile.availableEndDate);
            }
        }

        private void TryAddUpdateTimer(Tile tile, string date)
        {
            // Empty dates are skipped. A date that is already keyed belongs to another child tile
            // with the same boundary, so one timer covers both tiles.
            if (!String.IsNullOrEmpty(date) && !UpdateTimers.ContainsKey(date))
            {
                // The timer is aimed 2 seconds after the boundary, measured against server time.
                // For example, an end date 10 minutes after ServerTimeNow gives waitTime 602000
                // ms. Boundaries already past get no timer.
                DateTime updateTime = DateUtil.ToDateTime(date, DateUtil.SqlDateFormat).AddSeconds(2);
                DateTime now = DateUtil.ServerTimeNow;
                if (updateTime > now) {
                    long waitTime = Convert.ToInt64((updateTime - now).TotalMilliseconds);
                    try
                    {
                        UpdateTimers.Add(date, new System.Threading.Timer(o =>
                        {
                            // Fires once, on a thread-pool thread; the stage renders on the UI thread.
                            Device.BeginInvokeOnMainThread(() => Refresh(Model.tile));
                        }, null, waitTime, System.Threading.Timeout.Infinite));
                    }
                    catch (Exception e)
                    {
                        // System.Threading.Timer rejects a due time above 4294967294 ms (about
                        // 49.7 days). A boundary further away throws here, is only logged and gets
                        // no timer.
                        Logger.Debug(e, $"Refresh timer on date restricted tile with ID: {tile.tileID} fell outside of max wait time.");
                    }
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height) //form resize
        {
            base.OnSizeAllocated(width, height);
        }
    }
}
