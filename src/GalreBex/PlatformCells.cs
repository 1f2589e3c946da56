/*
 * Defines list cells: a note row that binds its thumbnail, title, quoted text and note text to the
 * row object and offers a Delete context action, a word-wrapping label with a line limit, and a
 * placeholder cell of almost no height. In the note row, each line-limited label is hooked by
 * UpdateConstraintsBasedOnWidth so that its size changes re-run the whole row's layout.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Web;

namespace GalreBex
{
    /// <summary>
    /// Row cell for a saved note. The binding context must expose Tile.title, CleanedQuote, Text
    /// and Tile.ThumbnailImage.FilePath, and delete expects it to be an Annotation.
    /// </summary>
    public class NoteViewCell : ViewCell
    {
        public Label nameLabel;
        public LineLimitedLabel quotedText;
        public LineLimitedLabel noteText;
        public StackLayout textDetailStack;
        public StackLayout imgStack;
        public StackLayout imgContainer;
        public StackLayout cellLayout;
        
        public NoteViewCell()
        {
            nameLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = AppSettings.defaultFont,
                FontSize = 18,
                TextColor = App.model.Colors.ListPageText
            };
            nameLabel.SetBinding(Label.TextProperty, "Tile.title");
            // Device.OnPlatform picks by platform in the order iOS, Android, Windows Phone, so the
            // 18 set above is replaced by the named Small size, or by 16 on Android.
            nameLabel.FontSize = Device.OnPlatform(Device.GetNamedSize(NamedSize.Small, nameLabel), 16, Device.GetNamedSize(NamedSize.Small, nameLabel));

            quotedText = new LineLimitedLabel()
            {
                HorizontalOptions = LayoutOptions.Start,
                MaxLines = 2,
                BackgroundColor = App.model.Colors.TextHighlighter,
                FontFamily = AppSettings.defaultTextFont,
                FontSize = 15,
                TextColor = App.model.Colors.ListPageText
            };
            // Hooked before cellLayout is built; the handler reads that field only when a size
            // change fires.
            UpdateConstraintsBasedOnWidth(quotedText);
            quotedText.SetBinding(Label.TextProperty, "CleanedQuote");
            quotedText.FontSize = Device.OnPlatform(Device.GetNamedSize(NamedSize.Small, quotedText), 16, Device.GetNamedSize(NamedSize.Small, quotedText));

            noteText = new LineLimitedLabel()
            {
                HorizontalOptions = LayoutOptions.Start,
                MaxLines = 3,
                FontFamily = AppSettings.defaultTextFont,
                FontSize = 15,
                TextColor = App.model.Colors.ListPageText
            };
            UpdateConstraintsBasedOnWidth(noteText);
            noteText.SetBinding(Label.TextProperty, "Text");
            noteText.FontSize = Device.OnPlatform(Device.GetNamedSize(NamedSize.Small, noteText), 16, Device.GetNamedSize(NamedSize.Small, noteText));

            textDetailStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 7
            };
            
            textDetailStack.Children.Add(nameLabel);
            textDetailStack.Children.Add(quotedText);
            textDetailStack.Children.Add(noteText);

            Image tapImage = new Image() { Source = AppSettings.AssetPath + "tap.png", HeightRequest = 14 };

            Image tileThumbImg = new Image() { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Aspect=Aspect.AspectFit };
            tileThumbImg.SetBinding(Image.SourceProperty, "Tile.ThumbnailImage.FilePath");
            // A narrow slot at the end of the row, 8 units wide, holds the 14-high tap hint icon.
            Xamarin.Forms.ContentView tapImageSlot = new Xamarin.Forms.ContentView() { WidthRequest = 8, MinimumWidthRequest = 8, Content=tapImage, HorizontalOptions = LayoutOptions.End };

            // Fixed 90 by 100 box for the thumbnail; AspectFit keeps the whole image visible
            // inside it.
            imgContainer = new StackLayout() { Orientation = StackOrientation.Horizontal, HeightRequest = 90, WidthRequest = 100, MinimumWidthRequest = 100 };
            imgContainer.Children.Add(tileThumbImg);
            imgContainer.HorizontalOptions = LayoutOptions.Start;
            imgContainer.VerticalOptions = LayoutOptions.Center;
            
            cellLayout = new StackLayout()
            {
                Padding = new Thickness(10, 5),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 7
            };
            cellLayout.Children.Add(imgContainer);
            cellLayout.Children.Add(textDetailStack);
            cellLayout.Children.Add(tapImageSlot);

            var deleteMenuItem = new MenuItem
            {
                Text = "Delete",
                IsDestructive = true
            };

            // A binding with path "." gives the menu item the whole row object as its
            // CommandParameter, which OnDelete reads.
            deleteMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            deleteMenuItem.Clicked += OnDelete;
            ContextActions.Add(deleteMenuItem);

            View = cellLayout;
        }

        public void OnDelete(object sender, EventArgs e)
        {
            var menuItem = (MenuItem)sender;
            // If the row object is not an Annotation, annotation is null and annotation.ID throws.
            Annotation annotation = menuItem.CommandParameter as Annotation;
            // The note is deleted from the current account first, then removed from the list
            // collection of the ResultListView<Annotation> that must be this cell's Parent, or the
            // cast throws.
            Authentication.CurrentAccount.Annotations.Delete(annotation.ID);
            ((ResultListView<Annotation>)Parent).ParentList.ListCollection.Remove(annotation);
        }

        public void UpdateConstraintsBasedOnWidth(View view) 
        {
            // The handler is not removed in this class, so it lives as long as the view; each
            // Width or Height change forces cellLayout to lay out again so the row re-measures
            // around the label's new size.
            view.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Width" || e.PropertyName == "Height") 
                {
                    cellLayout.ForceLayout();
                }
            };
        }
    }

    /// <summary>
    /// Label that wraps at word boundaries and can cap its number of lines through MaxLines.
    /// </summary>
    public class LineLimitedLabel : Label
    {
        public LineLimitedLabel(int maxLines = 1)
        {
            MaxLines = maxLines;
            LineBreakMode = LineBreakMode.WordWrap;
        }

        /// <summary>
        /// A call with no arguments binds to this constructor rather than the one with the optional
        /// parameter, so MaxLines keeps Label's default here.
        /// </summary>
        public LineLimitedLabel()
        {
            LineBreakMode = LineBreakMode.WordWrap;
        }

        public void HighlightSubstring()
        {

        }
    }

    /// <summary>
    /// Cell with a row height of 0.001 whose BoxView fills it, so a row using this template takes
    /// up almost no vertical space.
    /// </summary>
    public class HiddenDataTemplate : ViewCell
    {
        public HiddenDataTemplate()
        {
            Height = 0.001;
            View = new BoxView() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
        }
    }
}
