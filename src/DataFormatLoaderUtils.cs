/*
 * Converts between Unity vectors, colors and floats and slash-separated text using the invariant
 * culture, so files read the same under any system locale. Each decoder splits on '/' and accepts
 * either one number, which is copied to every component, or exactly one number per component. Any
 * other count logs an error and returns zero. Encoders write at most five decimals, so decoding
 * their output gives values rounded to that precision.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class DataFormatLoaderUtils {

    /// <summary>
    /// Example: "2" gives (2,2,2,2), "1/2/3/4" gives (1,2,3,4), and "1/2/3" logs an error and
    /// returns Vector4.zero. A non-numeric part makes float.Parse throw instead of logging.
    /// </summary>
    public static Vector4 DecodeVector4(string str) {
        string[] values = str.Split('/');

        if (values.Length == 1) {
            float val = float.Parse(values[0], CultureInfo.InvariantCulture);
            return new Vector4(val, val, val, val);
        } else if (values.Length == 4) {
            return new Vector4(float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture), float.Parse(values[2], CultureInfo.InvariantCulture), float.Parse(values[3], CultureInfo.InvariantCulture));
        }

        Debug.LogError("invalid number format:" + str + " should be (x/y/z/w)");
        return Vector4.zero;
    }

    public static string EncodeVector4(Vector4 vector) {
        // The 0.##### pattern drops trailing zeros: (1, 0.5, 0.1234567, 0) becomes
        // "1/0.5/0.12346/0".
        return string.Format(CultureInfo.InvariantCulture, "{0:0.#####}/{1:0.#####}/{2:0.#####}/{3:0.#####}", vector.x, vector.y, vector.z, vector.w);
    }

    public static Vector3 DecodeVector3(string str) {
        string[] values = str.Split('/');

        if (values.Length == 1) {
            float val = float.Parse(values[0], CultureInfo.InvariantCulture);
            return new Vector3(val, val, val);
        } else if (values.Length == 3) {
            return new Vector3(float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture), float.Parse(values[2], CultureInfo.InvariantCulture));
        }

        Debug.LogError("invalid number format:" + str + " should be (x/y/z)");
        return Vector3.zero;
    }

    public static string EncodeVector3(Vector3 vector) {
        return string.Format(CultureInfo.InvariantCulture, "{0:0.#####}/{1:0.#####}/{2:0.#####}", vector.x, vector.y, vector.z);
    }


    public static Vector2 DecodeVector2(string str) {

        string[] values = str.Split('/');
        if (values.Length == 1) {
            float val = float.Parse(values[0], CultureInfo.InvariantCulture);
            return new Vector2(val, val);
        } else if (values.Length == 2) {
            return new Vector2(float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture));
        }

        Debug.LogError("invalid number format:" + str + " should be (x/y)");
        return Vector2.zero;
    }

    public static string EncodeVector2(Vector2 vector) {
        return string.Format(CultureInfo.InvariantCulture, "{0:0.#####}/{1:0.#####}", vector.x, vector.y);
    }

    public static string EncodeFloat(float value) {
        return string.Format(CultureInfo.InvariantCulture, "{0:0.#####}", value);
    }

    public static float DecodeFloat(string str) {
        return float.Parse(str, CultureInfo.InvariantCulture);
    }

    public static Color DecodeColor(string str) {
        // This relies on Unity's implicit conversion between Vector4 and Color, so r,g,b,a map to
        // x,y,z,w. A single number sets all four channels, alpha included.
        return DecodeVector4(str);
    }

    public static string EncodeColor(Color color) {
        return EncodeVector4(color);
    }

}
