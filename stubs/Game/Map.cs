/*
 * Plain stand-in for the game's map and climbing progress. MapHandler.Start calls InitializeMap;
 * a segment's profile is read through MapSegment.dayNightProfile. SetSegmentComplete and
 * JumpToSegment move the progress point reached and blend the day-night manager to that segment's
 * profile. Patched methods are never inlined.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Zorro.Core;

public class Biome
{
    public enum BiomeType { Shore, Tropics, Alpine, Mesa, Roots, Gloom, Thecitadel, Nadir, Caldera, Peak }
}

public class MapHandler : Singleton<MapHandler>
{
    public MapSegment[] segments = new MapSegment[0];
    public MapSegment[] variantSegments = new MapSegment[0];

    private void Start()
    {
        InitializeMap();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeMap()
    {
        foreach (MapSegment segment in segments)
            if (segment.segmentParent != null) segment.segmentParent.SetActive(true);
    }

    public class MapSegment
    {
        public GameObject segmentParent;
        public DayNightProfile _dayNightProfile;

        public DayNightProfile dayNightProfile
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _dayNightProfile;
        }
    }
}

public class MountainProgressHandler : Singleton<MountainProgressHandler>
{
    public ProgressPoint[] progressPoints = new ProgressPoint[0];
    public int maxProgressPointReached;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSegmentComplete(int segment)
    {
        if (segment + 1 > maxProgressPointReached) maxProgressPointReached = segment + 1;
        BlendTo(segment + 1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void JumpToSegment(int segment)
    {
        maxProgressPointReached = segment;
        BlendTo(segment);
    }

    private static void BlendTo(int segment)
    {
        MapHandler map = Singleton<MapHandler>.Instance;
        if (map == null || DayNightManager.instance == null || segment >= map.segments.Length) return;
        DayNightManager.instance.BlendProfiles(map.segments[segment].dayNightProfile);
    }

    public class ProgressPoint
    {
        public string title;
        public Biome.BiomeType biome;
    }
}
