using System.Text.Json.Serialization;
namespace music.Models;
/// <summary>
/// Tags and audio properties read from the file. The texts derive from the stored values, so only
/// those are saved; a zero rate, depth, channel count or bitrate shows as unknown. Bitrate is in
/// kbps and Size in bytes; a gain is null where the file has no ReplayGain tag.
/// </summary>
public sealed class AudioInfo{public string Codec{get;set;}="";public string AlbumArtist{get;set;}="";public int Year{get;set;}public string Genres{get;set;}="";public int SampleRate{get;set;}public int BitDepth{get;set;}public int Channels{get;set;}public int Bitrate{get;set;}public bool IsLossless{get;set;}public long Size{get;set;}public double? TrackGain{get;set;}public double? AlbumGain{get;set;}[JsonIgnore]public string SampleRateText=>SampleRate>0?$"{SampleRate/1000.0:0.#} kHz":"未知";[JsonIgnore]public string BitDepthText=>BitDepth>0?$"{BitDepth} bit":"未知";[JsonIgnore]public string ChannelsText=>Channels switch{0=>"未知",1=>"单声道",2=>"立体声",_=>$"{Channels} 声道"};[JsonIgnore]public string BitrateText=>Bitrate>0?$"{Bitrate} kbps":"未知";[JsonIgnore]public string LosslessText=>IsLossless?"无损":"有损";[JsonIgnore]public string SizeText=>$"{Size/1048576.0:0.0} MB";}
