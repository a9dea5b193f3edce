using UnityEngine;
using System.Collections;

/// <summary>
/// The 9 by 9 board of a level: its blocks, background cells, input and turns. Grids are indexed
/// [column, row]. Only the members are declared yet; the board issue writes their behaviour.
/// </summary>
public class PZBoardController : MonoBehaviour {
	public const int DIM = 9;

	private static PZBoardController _Instance = null;

	public PZLevel level;
	public PZLevelBlockController[,] levelBlocks = new PZLevelBlockController[DIM, DIM];
	public SpriteRenderer backgroundSpriteRenderer;
	public float adjustScale = 1f;

	public AudioSource tile1Audio;
	public AudioSource tile2Audio;
	public AudioSource tile3Audio;
	public AudioSource clearAudio;
	public AudioSource comboAudio;
	public AudioSource blockChocolateAudio;
	public AudioSource blockCrystalAudio;
	public AudioSource blenderAudio;
	public AudioSource bossAttackAudio;
	public AudioSource bossStunnedAudio;
	public AudioSource bossChargeAudio;
	public AudioSource bossDeathAudio;
	public AudioSource minionStunnedAudio;
	public AudioSource minionChargeAudio;
	public AudioSource minionDeathAudio;
	public AudioClip sfxCombo1;
	public AudioClip sfxCombo2;

	public PZConsumableEffect ActiveConsumableEffect { get; set; }
	public bool InputEnabled { get; set; }

	public static PZBoardController Instance() {
		return _Instance;
	}

	void Awake() {
		_Instance = this;
	}

	public void InitializeBoard() {
	}

	public void ReStartLevel() {
	}

	public void FinishedPreGameStart() {
	}

	public void FinishedPreGameOver() {
	}

	public void FinishedPreGameWin() {
	}

	public void DidActivateConsumableEffect() {
	}

	public IEnumerator AnimatedShuffleBoard(bool free) {
		yield break;
	}

	public PZLevelBlockController LevelBlockControllerAt(int r, int c) {
		return null;
	}

	public PZLevelBlockController SpawnBlock(LevelBlockType type, int r, int c) {
		return null;
	}

	public PZLevelBgCell SpawnBgCell(BgCellType type, int r, int c) {
		return null;
	}

	public void ReplaceInfectedBlock(PZLevelBlockInfected block, LevelBlockType type) {
	}

	public void ClearBlockAt(int c, int r) {
	}

	public bool isBlockInfected(PZLevelBlockController block) {
		return false;
	}

	public Vector3 PositionFor(int r, int c) {
		return Vector3.zero;
	}

	public Vector3 PositionForFloat(float r, float c) {
		return Vector3.zero;
	}

	public void PlayBlockFall() {
	}

	public void PlayMinionAttack() {
	}

	public void PlaySparkleLines() {
	}

	public void PlayParticlesOn(Vector3 position, Color color) {
	}

	public void PlayShatter2ParticlesOn(Vector3 position) {
	}

	public void PlayChocolateParticlesOn(Vector3 position) {
	}

	public void PlayCrystalParticlesOn(Vector3 position) {
	}

	public void PlayGlowOn(Vector3 position, Color color) {
	}

	public void PlayGlowStarOn(Vector3 position, Color color) {
	}

	/// <summary>
	/// Sends a glow from one point to another; answers how long the flight takes, in seconds.
	/// </summary>
	public float PlayGlowMove(Vector3 from, Vector3 to, Color color) {
		return 0f;
	}
}
