/*
 * Enumerations for the theme, repeat and replay-gain modes used by the player models.
 */
namespace music.Models;
public enum ThemeMode{Dark,Light,System} public enum RepeatMode{Off,All,One} public enum ReplayGainMode{Off,Track,Album}
