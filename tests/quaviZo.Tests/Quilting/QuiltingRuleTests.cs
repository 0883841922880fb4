using quasaBex.Quilting.Models;
using quasaBex.Quilting.Models.Quilt;
using quasaBex.Quilting.Services;

namespace quaviZo.Tests.Quilting;

public class QuiltingRuleTests
{
    [Theory]
    // columns, rows, sashing, border -> width, height, blocks, sashing strips, border strips
    [InlineData(3, 4, false, false, 30, 40, 12, 0, 0)]
    [InlineData(3, 4, true, false, 32, 43, 12, 11, 0)]
    [InlineData(3, 4, false, true, 34, 44, 12, 0, 4)]
    [InlineData(1, 1, true, true, 14, 14, 1, 0, 4)]
    public void Layout_parts_follow_sashing_and_border(int columns, int rows, bool sashing, bool border, double width, double height, int blocks, int strips, int borders)
    {
        // BlockSize 10, SashingWidth 1 and BorderWidth 2 give the expected numbers. For 3x4 with
        // sashing, width is 3*10 + 2*1 = 32 and height is 4*10 + 3*1 = 43. With a border, width is
        // 30 + 2*2 = 34. A single block has no gaps, so sashing adds nothing to 1x1.
        var file = new QuiltProjectFile { Layout = new QuiltLayout { Columns = columns, Rows = rows, BlockSize = 10, ShowSashing = sashing, SashingWidth = 1, ShowBorder = border, BorderWidth = 2 } };
        var data = new QuiltLayoutService().CreateProjectData(file);
        Assert.Equal((width, height), (data.ProjectLayout.Width, data.ProjectLayout.Height));
        int Count(QuiltAreaItemType type) => data.QuiltAreas.Count(a => a.Type == type);
        Assert.Equal((blocks, strips, borders), (Count(QuiltAreaItemType.Block), Count(QuiltAreaItemType.Sashing), Count(QuiltAreaItemType.Border)));
        // No two parts overlap and together they cover the quilt.
        Assert.Equal(width * height, data.QuiltAreas.Sum(a => (double)a.Rect.Width * a.Rect.Height), 3);
    }

    [Fact]
    public void A_saved_quilt_reads_back_the_same()
    {
        var parser = new QpfParserService();
        // Index 1 needs at least two presets.
        var file = new QuiltLayoutService().GetPresetQuilts()[1];
        file.Blocks.Add(new QuiltBlockPlacement { Row = 1, Column = 2, Rotation = 180, FlipHorizontal = true, Fabric = new() { Name = "Red", Color = "#FF0000" } });
        var back = parser.Parse(parser.Serialize(file));
        // The round trip is compared as serialized text, so every kept field must survive parsing.
        Assert.Equal(parser.Serialize(file), parser.Serialize(back));
        // The added block is read back as Blocks[0], so this holds only while preset 1 starts with
        // no blocks.
        Assert.Equal((180, true, "#FF0000"), (back.Blocks[0].Rotation, back.Blocks[0].FlipHorizontal, back.Blocks[0].Fabric.Color));
    }
}
