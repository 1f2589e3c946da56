/*
 * Sets up a list page of annotations that shows each one in a note cell, maps each annotation to
 * its tile for navigation, and searches on each annotation's searchable string.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalreBex
{
    public sealed class NotesListPage: ListPage<Annotation>
	{
        public NotesListPage():
            base("Notes", 120){
			this.dataTemplate = new DataTemplate(typeof(NoteViewCell));
            this.TileNavigator = (Annotation n) =>
            {
                return n.Tile;
            };
            this.SearchableField = (Annotation t) =>
            {
                return t.SearchableString;
            };
            this.InitializeView("Search Notes", true);
        }


		protected override IEnumerable<Annotation> GetRefreshContent()
		{
			// Refresh content comes from the current account's annotation store, so the list shows
			// only that account's notes.
			return Authentication.CurrentAccount.Annotations.GetAllObjects();
		}
	}
}
