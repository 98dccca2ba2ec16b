/*
 * A read-only list of ten landscape screen sizes in pixels, each stored as width by height;
 * ReadOnlyCollection makes Add or Remove through the IList throw NotSupportedException.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public static class ResolutionsConstants
{
    /// <summary>
    /// The static readonly field fixes the reference, and the wrapper blocks changes to the
    /// contents.
    /// </summary>
    public static readonly IList<Vector2> RESOLUTION_LIST = new ReadOnlyCollection<Vector2>(new List<Vector2>()
    {
        new Vector2 (800, 480),
        new Vector2 (960, 640),
        new Vector2 (1136, 640),
        new Vector2 (1024, 768),
        new Vector2 (1280, 800),
        new Vector2 (1334, 750),
        new Vector2 (1920, 1080),
        new Vector2 (2048, 1536),
        new Vector2 (2560, 1440),
        new Vector2 (2560, 1600)
    });

}
