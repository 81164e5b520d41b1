/*
 * Player state holding tracks, queue, playback settings and playlists, plus an observable playlist
 * model.
 */
namespace music.Models;
using System.Collections.Generic;
/// <summary>
/// Defaults are version 1, volume 65 and repeat All, with empty lists and a new Settings object.
/// </summary>
public sealed class PlayerState{public int Version{get;set;}=1;public List<Track> Tracks{get;set;}=[];public string? CurrentTrackId{get;set;}public double Position{get;set;}public double Volume{get;set;}=65;public bool Shuffle{get;set;}public RepeatMode Repeat{get;set;}=RepeatMode.All;public List<string> QueueIds{get;set;}=[];public AppearanceSettings Settings{get;set;}=new();public List<Playlist> Playlists{get;set;}=[];public string? NextTrackId{get;set;}}
/// <summary>
/// Id defaults to a new GUID written as 32 hex digits without hyphens. Editing TrackIds in place
/// raises nothing, so NotifyContentsChanged is called afterward.
/// </summary>
public sealed class Playlist:music.Infrastructure.ObservableObject{public string Id{get;set;}=System.Guid.NewGuid().ToString("N");private string _name="新建歌单";public string Name{get=>_name;set=>Set(ref _name,value);}public List<string> TrackIds{get;set;}=[];public void NotifyContentsChanged()=>Raise(nameof(TrackIds));}
