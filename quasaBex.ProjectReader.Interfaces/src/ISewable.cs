/*
 * Describes a sewable item: its ID, its load type as text and as an enum, its icon and source, its
 * kind and its settings.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface ISewable
    {
		/// <summary>
		/// There are only three values. Video and Embroidery are 0, Image and Stitch are 1,
		/// PopupHelp and Motif are 2.
		/// </summary>
		public enum PresentableKind
		{
			spx = 0,
			sh7,
			vp3,
			Video = spx,
			Image = sh7,
			PopupHelp = vp3,
			Embroidery = spx,
			Stitch = sh7,
			Motif = vp3,
		}
		/// <summary>
		/// Values are set explicitly to 0, 1 and 2. Each alias shares its value with one of the
		/// original names.
		/// </summary>
		public enum ELoadType
		{
			embroideryEdit_clearAndLoad = 0,
			currentEditor_insert = 1,
			sewMode_load = 2,
			Overwrite = embroideryEdit_clearAndLoad,
			Additive = currentEditor_insert,
			MoveAfter = sewMode_load,
		}

		string  Id { get; } 
		string? LoadType { get; } 
		ELoadType? LoadTypeEnum { get; } 
		string? IconSource { get ; } 
		string? SewableSource { get ;} 
		PresentableKind? SewableKind { get; } 

		ICollection<ISewableSetting> Settings { get; }

	}
}
