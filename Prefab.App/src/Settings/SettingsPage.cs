/*
 * Lists the settings pages, each with an explicit numeric value from zero to four.
 */
namespace Prefab.App.Settings;

public enum SettingsPage
{
	General = 0,
	Appearance = 1,
	Experience = 2,
	Permissions = 3,
	About = 4,
}
