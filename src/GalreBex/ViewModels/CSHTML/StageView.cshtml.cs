using System.Linq;

namespace GalreBex.ViewModels.CSHTML
{
    /// <summary>
    /// The stage page: the stage's and tiles' styles, the tiles' click functions, and one column per
    /// child tile, as the StageView template writes it.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorTemplatePreprocessor", "2.6.0.0")]
    public class StageView : RazorTemplateBase
    {
        public RazorModel Model { get; set; }

        public override void Execute()
        {
            var stage = Model.tile.LinkedStage ?? App.model.Stages.GetObjectByID(0);
            WriteLiteral("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\" />\n<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\" />\n<title>");
            Write(stage.title);
            WriteLiteral("</title>\n<style>\n");
            WriteLiteral(stage.ParsedStyles());
            WriteLiteral("</style>\n<script>\n");
            WriteLiteral(stage.ParsedActions());
            WriteLiteral("</script>\n</head>\n<body>\n<div class=\"container\">\n<div class=\"row\">\n");
            foreach (var child in stage.Children.Where(c => c.Tile != null))
            {
                WriteLiteral(child.TileHTML());
            }
            WriteLiteral("</div>\n</div>\n</body>\n</html>\n");
        }
    }
}
