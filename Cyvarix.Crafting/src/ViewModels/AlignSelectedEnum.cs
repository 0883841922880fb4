namespace Cyvarix.Crafting.ViewModels;
//RECENTLY ADDED: Align Vertical Top ,Align Vertical Middle , Align Vertical Bottom.
//Temprariely added: distribute vertical and distribute horizontal

    public enum AlignSelectedEnum
    {
        /// <summary>
        /// Values are explicit: horizontal options are 0 to 3 and vertical ones 4 to 7, each group
        /// ending with Distribute.
        /// </summary>
        HorizontalLeft = 0,
        HorizontalCenter = 1,
        HorizontalRight = 2,
        HorizontalDistribute = 3,

        VerticalTop = 4,
        VerticalCenter = 5,
        VerticalBottom = 6,
        VerticalDistribute = 7,
}
