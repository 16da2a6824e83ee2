/*
 * Wraps a SnapShot model for binding: Init stores it as OriginalModel, which is null when the
 * model is not a SnapShot.
 */
namespace Daldevik.Core.Mvvm.ViewModels
{
	using Daldevik.Utility.Mvvm.ViewModels;

	public class SnapShotViewModel : Utility.Mvvm.ModelViews.ModelView
	{
		public Core.Mvvm.Models.SnapShot OriginalModel { get => GetValue<Core.Mvvm.Models.SnapShot>(); set => SetValue(value); }

		public SnapShotViewModel()
		{
		}

		public override void Init(Database.Abstracts.AbsCore model)
		{
			OriginalModel = model as Core.Mvvm.Models.SnapShot;
		}
	}
}
