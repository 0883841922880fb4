using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.ViewModels
{
	/// <summary>
	/// Material setting for the different materials.
	/// This object can also be used to save all the settings for the current selected crafting mat
	/// </summary>
	public class CraftingMaterialColorSettings
	{
		/// <summary>
		/// The width and height in mm start at zero and are not derived from the size name here.
		/// They must be set before fit checks give a meaningful answer.
		/// </summary>
		public CraftingMaterialColorSettings(string materialSize = "12-inch-by-12-inch")
		{
			this.MaterialSize = materialSize;
		}

		/// <summary>
		/// The 24-by-12 mat for everybody: landscape where it fits the machine, portrait on a machine
		/// that takes mats no wider than 12 inches.
		/// </summary>
		public void SetDefaultCraftingMatForMachineSize(CraftingMachineSize machineSize)
		{
			if (machineSize == CraftingMachineSize._12inch)
			{
				this.CraftingMat = CraftingMatItem.keyMat24InchBy12InchPortrait;
				return;
			}

			// On by default for everybody since we don't know what mat people use.
			this.CraftingMat = CraftingMatItem.keyMat24InchBy12InchLandscape;
		}

		/// <summary>
		/// With no mat, only the width is limited by the machine: at most 609.6 mm (24 × 25.4) on a
		/// 24-inch machine and 304.8 mm (12 × 25.4) on any other. Height is not checked in that
		/// case.
		/// </summary>
		public bool MaterialFitsInCraftingMat(CraftingMatItem craftingMat, CraftingMachineSize machineSize)
		{
			if (craftingMat == null || craftingMat.Key == CraftingMatItem.keyMatNone)
			{
				if (this.MaterialSizeWidthInMm > 609.6f)
				{
					return false;
				}
				if (this.MaterialSizeWidthInMm > 304.8f && machineSize != CraftingMachineSize._24inch)
				{
					return false;
				}
				return true;
			}
			// With a mat, both dimensions must be within the mat's size. Equal sizes still fit.
			if (craftingMat != null && (this.MaterialSizeWidthInMm > craftingMat.WidthInMm || this.MaterialSizeHeightInMm > craftingMat.HeightInMm))
			{
				return false;
			}
			return true;
		}

		public string CraftingMat = "24-inch-by-12-inch-landscape"; // Default to the 24 inch by 12 inch mat since this is likely the most used mat.
		public string MaterialKey;
		public string MaterialSize = "12-inch-by-12-inch"; // The "UI" material size name. The same as the key right now.
		public float MaterialSizeWidthInMm; // The material size in MM to be used to work out if the design will fit in a crafting mat.
		public float MaterialSizeHeightInMm; // The material size in MM to be used to work out if the design will fit in a crafting mat.
		public int ArrangeCutPieces = -1; // An Auto calculate default value is -1
		public bool ArrangeManually = false; // If you manually move the design anywhere. Do not auto arrange.
		public bool QuickWeld = true; // Always default to on
		public bool FlipForReverseCutting = false; // If we need to flip the design since we are cutting with the reverse side 
		public string CraftingMatIcon; // Small crafting mat thumbnail for the crafting mat (blue with a rulers)
		public string CraftingMatImg; // Larger crafting mat thumbnail for the UI.
		public string FamilyKey; // The palette family for the design
	}
}
