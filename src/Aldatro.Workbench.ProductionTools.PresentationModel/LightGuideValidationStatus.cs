/*
 * The four states a validation run can be in: Waiting, Running, Passed and Failed.
 */
namespace Aldatro.Workbench.ProductionTools.PresentationModel
{
	public enum LightGuideValidationStatus
	{
		Waiting,
		Running,
		Passed,
		Failed
	}
}
