/*
 * A key-value setting that records whether it sat inside a setting tag.
 */
namespace quasaBex.ProjectReader.Interfaces
{
	public interface ISewableSetting
	{
		bool LocatedInSettingTag { get; }
		string? Key{get;}
		string? Value{get;}
	}
}
