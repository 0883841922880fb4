/*
 * Wraps MachineRepository so that reads also include a fixed set of built-in machines, while
 * writes and deletes go straight to the stored repository. GetAll and GetSelectedMachines append
 * the built-in list after the database results. GetMachineByID checks the built-in list first, so
 * a built-in entry wins over a stored machine with the same ID. The built-in machines are rebuilt
 * on every call and are never written to the database.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Repository;

namespace quasaBex.ProjectReader.Services;

internal class MachineRepositoryEx : IMachineRepository
{
	MachineRepository _rep;

	internal MachineRepositoryEx(IDatabaseConnection db)
	{
		_rep = new MachineRepository(db);
	}

	Task<int> IMachineRepository.AddMachine(Machine machine)
	{
		return _rep.AddMachine(machine);
	}

	public Task<int> AddMachines(List<Machine> machines)
	{
		return _rep.AddMachines(machines);
	}

	public Task<int> DeleteMachine(Machine machine)
	{
		return _rep.DeleteMachine(machine);
	}

	public async Task<List<Machine>> GetAll()
	{
		var list = await _rep.GetAll();
		// Results are not deduplicated, so a stored machine with a built-in ID would be listed
		// twice.
		list.AddRange(AdditionalMachines.MakeMachines());
		return list;
	}

	public async Task<Machine> GetMachineByID(string identifier)
	{
		// A null identifier matches no built-in entry and is passed on to the stored repository
		// unchanged.
		var x = AdditionalMachines.MakeMachines().Where(x => identifier?.Equals(x.ID) ?? false).FirstOrDefault();
		return x ?? await _rep.GetMachineByID(identifier);
	}

	public async Task<List<Machine>> GetSelectedMachines()
	{
		var list = await _rep.GetSelectedMachines();
		// Built-ins are appended whatever their Selected value.
		list.AddRange(AdditionalMachines.MakeMachines());
		return list;
	}

	public Task<int> UpdateMachine(Machine machine)
	{
		return _rep.UpdateMachine(machine);
	}

	public Task<int> UpdateMachineSelectedStatus(Machine machine)
	{
		return ((IMachineRepository)_rep).UpdateMachineSelectedStatus(machine);
	}
}

static class AdditionalMachines
{
	/// <summary>
	/// Builds the two built-in entries. Their IDs come from resource codes through
	/// MachineIDFromCode, and both share the same image, thumbnail, product page and guide values.
	/// </summary>
	static IEnumerable<Machine> Des_Sapphire85_Ruby90()
	{
		#region Designer Sapphire 85

		var desSap85=
			"https://shop.example/collections/heavy-duty-machines/products/heavy-duty-4423-sewing-machine?variant=47703952556311";
		var desSap85_image = "5f37a9d664fc69409d509fc649a9006b1a26322f.png";
		var desSap85_thumb = "cf25c61766d2d0f5a6a943d52976803c0c2398c4.png";
		var desSap85_Userguide = "4423HD_471334026A_EN.pdf";

		#endregion

		var spr = new ProjectReaderMachines(null);

		var desSap85ID = spr.MachineIDFromCode(ProjectReaderResources.AHV16202);
		var desRuby90ID = spr.MachineIDFromCode(ProjectReaderResources.FHV20902);

		Machine[] result =
		{
			# region New

			new()
			{
				ID = desSap85ID,
				Name = "Designer Sapphire 85",
				ShortName = "DesSap85",
				Manufacturer = "Landelio Viking",
				Description = "JoyOS Advisor",
				Image = desSap85_image,
				ThumbnailImage = desSap85_thumb,
				ProductPageURL = desSap85,
				LearningCenter = "Learning Center",
				UserGuide = desSap85_Userguide,
				Selected = 1 
			},
			new()
			{
				ID = desRuby90ID,
				Name = "Designer Ruby 90",
				ShortName = "DesRby90",
				Manufacturer = "Landelio Viking",
				Description = "JoyOS Advisor",
				Image = desSap85_image,
				ThumbnailImage = desSap85_thumb,
				ProductPageURL = desSap85,
				LearningCenter = "Learning Center",
				UserGuide = desSap85_Userguide,
				Selected = 1 
			}

			#endregion
		};

		return result;
	}


	/// <summary>
	/// Each call returns new Machine instances, so changes to a returned entry do not persist.
	/// </summary>
	internal static IEnumerable<Machine> MakeMachines()
	{
		return Des_Sapphire85_Ruby90();
	}
}
