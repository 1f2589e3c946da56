/*
 * Wraps one Tile so that it can be passed as a model object.
 */
namespace GalreBex
{
    public class RazorModel
    {
    	public RazorModel(Tile tile)
    	{
            this.tile = tile;
    	}

        public Tile tile { get; set; }
    }
}
