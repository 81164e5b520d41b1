using System.Collections.Generic;
namespace music.Models;
/// <summary>
/// The settings the window keeps: theme, speed, ReplayGain, output device (empty for the default),
/// the equalizer with its ten band gains in dB, and the library folders with their checkpoints.
/// </summary>
public sealed class AppearanceSettings{public ThemeMode Theme{get;set;}=ThemeMode.Dark;public double Speed{get;set;}=1;public ReplayGainMode ReplayGain{get;set;}public string OutputDeviceId{get;set;}="";public bool EqualizerEnabled{get;set;}public float[] EqualizerBands{get;set;}=new float[10];public List<string> LibraryFolders{get;set;}=[];public Dictionary<string,long> FolderCheckpoints{get;set;}=[];}
