/// <summary>
/// Reduces a width and height to a ratio pair. It tries multipliers 1, 2, 3 and so on until
/// width/height times the multiplier, rounded to two decimals, equals its nearest integer. It then
/// returns that rounded product and the multiplier. The four overloads run the same loop on ints or
/// a Vector2, and the debug overloads also log the result.
/// </summary>
public static class AspectRatio
{
    public static UnityEngine.Vector2 GetAspectRatio(int x, int y)
    {
        // Float division, so 1920 and 1080 give about 1.7777778.
        float num = (float)x / (float)y;
        int num2 = 0;
        while (true)
        {
            num2++;
            // For 1920x1080, n=1 compares 1.78 with 2, n=2 compares 3.56 with 4, and so on until
            // n=9 compares 16.00 with 16, giving (16, 9); any product within 0.005 of an integer
            // also ends the loop.
            if (System.Math.Round((double)(num * (float)num2), 2) == (double)UnityEngine.Mathf.RoundToInt(num * (float)num2))
            {
                break;
            }
        }
        return new UnityEngine.Vector2((float)System.Math.Round((double)(num * (float)num2), 2), (float)num2);
    }

    public static UnityEngine.Vector2 GetAspectRatio(UnityEngine.Vector2 xy)
    {
        float num = xy.x / xy.y;
        int num2 = 0;
        while (true)
        {
            num2++;
            if (System.Math.Round((double)(num * (float)num2), 2) == (double)UnityEngine.Mathf.RoundToInt(num * (float)num2))
            {
                break;
            }
        }
        return new UnityEngine.Vector2((float)System.Math.Round((double)(num * (float)num2), 2), (float)num2);
    }

    public static UnityEngine.Vector2 GetAspectRatio(int x, int y, bool debug)
    {
        float num = (float)x / (float)y;
        int num2 = 0;
        while (true)
        {
            num2++;
            if (System.Math.Round((double)(num * (float)num2), 2) == (double)UnityEngine.Mathf.RoundToInt(num * (float)num2))
            {
                break;
            }
        }
        if (debug)
        {
            // The log prints the unrounded product, so it can differ from the returned x beyond
            // the second decimal.
            UnityEngine.Debug.Log(string.Concat(new object[]
            {
                "Aspect ratio is ",
                num * (float)num2,
                ":",
                num2,
                " (Resolution: ",
                x,
                "x",
                y,
                ")"
            }));
        }
        return new UnityEngine.Vector2((float)System.Math.Round((double)(num * (float)num2), 2), (float)num2);
    }

    public static UnityEngine.Vector2 GetAspectRatio(UnityEngine.Vector2 xy, bool debug)
    {
        float num = xy.x / xy.y;
        int num2 = 0;
        while (true)
        {
            num2++;
            if (System.Math.Round((double)(num * (float)num2), 2) == (double)UnityEngine.Mathf.RoundToInt(num * (float)num2))
            {
                break;
            }
        }
        if (debug)
        {
            UnityEngine.Debug.Log(string.Concat(new object[]
            {
                "Aspect ratio is ",
                num * (float)num2,
                ":",
                num2,
                " (Resolution: ",
                xy.x,
                "x",
                xy.y,
                ")"
            }));
        }
        return new UnityEngine.Vector2((float)System.Math.Round((double)(num * (float)num2), 2), (float)num2);
    }
}
