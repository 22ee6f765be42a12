/*
 * Enumerations for action results, comparison kinds, storyboard commands and threshold units.
 */
namespace WelteRio.Player.Model.Configuration
{
	public enum ActionEventResult
	{
		NoAction,
		InactiveAction,
		ActiveAction
	}

	public enum ConstraintType
	{
		GreaterThan,
		LessThan,
		Equal
	}

	public enum StoryboardAction
	{
		Start,
		Stop
	}

	public enum ThresholdUnitType
	{
		Percents,
		Pixels
	}
}
