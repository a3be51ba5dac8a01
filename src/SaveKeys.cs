/// <summary>
/// String keys for saved values and options, kept as constants so reads and writes of a setting
/// share one spelling.
/// </summary>
public class SaveKeys
{
	public const string SendStats = "send_stats";
	public const string LocalHighscore = "LocalHighscore";

	public const string DeathTipIndex = "death_tip_index";

    public const string saveFileVersion = "gameversion";
    public const string gameVersion = "gameversionstring";
	public const string showedEditorHelp = "showed_editor_help";
	
	//Parse cloud vars
	public const string option_MusicVolume = "opt_music_volume";
	public const string option_SFXVolume = "opt_sfx_volume";
	public const string disableCloudSave = "disable_cloud_save";
}
