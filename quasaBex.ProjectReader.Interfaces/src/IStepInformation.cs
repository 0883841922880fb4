namespace quasaBex.ProjectReader.Interfaces
{
    public interface IStepInformation
    {
		string PresentableID { get; } // of the step (string)
		string SewableID { get; } // of the step (string)
		int StepIndex { get; } // index of the step

		/// <summary>
		/// Optional start and stop of the step's part of the animation, in seconds.
		/// </summary>
		int? animation_start_second { get; } 
		int? animation_stop_second { get; } 

		string? Heading { get; } // optional string
		string? BodyHtml { get; } // optional string
		/// <summary>
		/// Each entry is (lazy byte loader, name, media type, resource subtype); the bytes load
		/// only when the delegate is invoked.
		/// </summary>
		public ICollection<(Func<Task<byte[]>> bytesMaker, string content, StepResourcePresentableType presentableType, StepResourceSubType subType)> Resources { get; } 

		// if set, the step is assigned to a specific sewable
		(string id, string typeString)? Sewable { get; } 
	}
}
