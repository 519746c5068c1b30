/// <summary>
/// Holds string identifiers as public constants, one per leaderboard or achievement entry, with no
/// other members or logic. Because they are const, each value is substituted into calling code at
/// compile time rather than read at run time. The leaderboard constants come in pairs per world
/// name, one for best time and one for remaining moves. These two kinds match the two scores that
/// World.UpdateLeaderboards can report: total best time and total remaining moves. World itself
/// takes its leaderboard identifiers from serialized string fields, not from these constants.
/// </summary>
public static class GPGSIds {
    	public const string leaderboard_murky_river__remaining_moves = "PLACEHOLDER_ID_01";
    	public const string achievement_last_minute_hookup = "PLACEHOLDER_ID_02";
    	public const string achievement_toil_and_trouble = "PLACEHOLDER_ID_03";
    	public const string leaderboard_murky_river__best_time = "PLACEHOLDER_ID_04";
    	public const string achievement_wild_trips = "PLACEHOLDER_ID_05";
    	public const string leaderboard_wildlands__remaining_moves = "PLACEHOLDER_ID_06";
    	public const string achievement_seven_assembly = "PLACEHOLDER_ID_07";
    	public const string achievement_foam_school_star = "PLACEHOLDER_ID_08";
    	public const string achievement_nine_at_a_time = "PLACEHOLDER_ID_09";
    	public const string achievement_murky_river_star = "PLACEHOLDER_ID_10";
    	public const string achievement_wiser_than_a_fish = "PLACEHOLDER_ID_11";
    	public const string achievement_penny_arcade = "PLACEHOLDER_ID_12";
    	public const string achievement_wild_quintet = "PLACEHOLDER_ID_13";
    	public const string achievement_a_green_scene = "PLACEHOLDER_ID_14";
    	public const string achievement_ten_is_zen = "PLACEHOLDER_ID_15";
    	public const string achievement_president_of_awesome = "PLACEHOLDER_ID_16";
    	public const string achievement_trespassing = "PLACEHOLDER_ID_17";
    	public const string achievement_coral_surf_star = "PLACEHOLDER_ID_18";
    	public const string achievement_red_all_over = "PLACEHOLDER_ID_19";
    	public const string achievement_you_there_halt = "PLACEHOLDER_ID_20";
    	public const string leaderboard_wildlands__best_time = "PLACEHOLDER_ID_21";
    	public const string achievement_forever_endeavor = "PLACEHOLDER_ID_22";
    	public const string achievement_wildlands_star = "PLACEHOLDER_ID_23";
    	public const string leaderboard_fresh_pond__best_time = "PLACEHOLDER_ID_24";
    	public const string achievement_wild_four_you = "PLACEHOLDER_ID_25";
    	public const string achievement_purple_people_person = "PLACEHOLDER_ID_26";
    	public const string achievement_eight_is_great = "PLACEHOLDER_ID_27";
    	public const string achievement_convene_fifteen = "PLACEHOLDER_ID_28";
    	public const string achievement_accrue_some_blue = "PLACEHOLDER_ID_29";
    	public const string achievement_super_smarty_pants = "PLACEHOLDER_ID_30";
    	public const string achievement_grand_spring_star = "PLACEHOLDER_ID_31";
    	public const string achievement_frugal_puzzler = "PLACEHOLDER_ID_32";
    	public const string achievement_wild_twice_nice = "PLACEHOLDER_ID_33";
    	public const string achievement_feeling_the_pinch = "PLACEHOLDER_ID_34";
    	public const string leaderboard_fresh_pond__remaining_moves = "PLACEHOLDER_ID_35";
    	public const string achievement_orange_collector = "PLACEHOLDER_ID_36";
    	public const string achievement_tricky_tides_star = "PLACEHOLDER_ID_37";
    	public const string achievement_wild_fiveoh = "PLACEHOLDER_ID_38";
    	public const string achievement_deep_space = "PLACEHOLDER_ID_39";
    	public const string achievement_hello_yellow = "PLACEHOLDER_ID_40";
    	public const string achievement_fresh_pond_star = "PLACEHOLDER_ID_41";
}
