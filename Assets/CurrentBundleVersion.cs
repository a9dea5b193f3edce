/// <summary>
/// The version of this build. The profile keeps the version it was saved with, so a change shows
/// that new fields need their defaults.
/// </summary>
public class CurrentBundleVersion {
	public readonly string version = "1.0";
}
