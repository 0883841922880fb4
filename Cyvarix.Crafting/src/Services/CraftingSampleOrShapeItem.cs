/*
 * Describes one sample or shape entry by name, file path and kind, with optional path data. All
 * values are set in the constructor and are read-only afterwards, and SamplesPathData stays null
 * when no data is passed.
 */
namespace Cyvarix.Crafting.Services
{
    public class CraftingSampleOrShapeItem
    {
        public enum EItemType { sample, shape };

        public CraftingSampleOrShapeItem(string itemFilePath, EItemType type, string[]? shapePathsData, string name)
        {
            ItemFilePath = itemFilePath; ItemType = type;
            Name = name;

            if (shapePathsData != null)
            {
                SamplesPathData = shapePathsData;
            }
        }

        public string Name { get; private set; }
        public string ItemFilePath { get; private set; }
        public EItemType ItemType { get; private set; }
        public string[]? SamplesPathData { get; private set; }
    }
}
