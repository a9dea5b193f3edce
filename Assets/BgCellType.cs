/// <summary>
/// Background cells under the blocks. The numbers are the level file's background codes; the spot
/// swapper is code 96 in the block grid.
/// </summary>
public enum BgCellType {
	powerup_horizontal = 0,
	powerup_vertical = 1,
	powerup_cross = 2,
	powerup_all_color = 3,
	obstacle_swapper = 96
}
