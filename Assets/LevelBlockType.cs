/// <summary>
/// Block kinds on the board. The numbers are the level file's block codes: 0 to 5 the colours, the
/// specials above them, each infection 10 above what it turns into.
/// </summary>
public enum LevelBlockType {
	basic_1 = 0,
	basic_2 = 1,
	basic_3 = 2,
	basic_4 = 3,
	basic_5 = 4,
	basic_6 = 5,
	// Last colour: anything above it is not a plain colour block.
	Purple = 5,
	special_tough = 10,
	special_tough_1Hit = 11,
	special_tough_2Hit = 12,
	special_immovable = 13,
	special_crystal = 14,
	special_infect_tough = 20,
	special_infect_tough_1Hit = 21,
	special_infect_tough_2Hit = 22,
	special_infect_immovable = 23,
	special_infect_crystal = 24,
	special_purple = 30
}
