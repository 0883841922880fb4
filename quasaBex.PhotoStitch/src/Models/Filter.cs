/*
 * Maps filter descriptions to JSON with Newtonsoft.Json, tying snake_case keys to properties. A
 * Filter holds display names, an image, an array of Preprocessing steps and one Algorithm with its
 * parameters. Each Preprocessing step names a Function and carries optional parameters.
 * PhotoForPreview carries a canvas and the monochrome settings.
 */
using Newtonsoft.Json;
#pragma warning disable CS1591

namespace quasaBex.PhotoStitch.Models;

public class Filter
{
    [JsonProperty("name")]
    public string? Name { get; set; }

    [JsonProperty("name_inches")]
    public string? NameInches { get; set; }

    [JsonProperty("filter_image")]
    public string? FilterImage { get; set; }

    [JsonProperty("preprocessing")]
    public Preprocessing[]? Preprocessing { get; set; }

    [JsonProperty("algorithm")]
    public Algorithm? Algorithm { get; set; }
}

public class Algorithm
{
    [JsonProperty("algorithm_type")]
    public string? AlgorithmType { get; set; }

    [JsonProperty("parameters")]
    public AlgorithmParameters? Parameters { get; set; }
}

public class AlgorithmParameters
{
    [JsonProperty("longest_side_in_mm")]
    public uint LongestSideInMm { get; set; }

    /// <summary>
    /// NullValueHandling.Ignore leaves out a null value when writing and skips an explicit null
    /// when reading; because the property is nullable, a missing key reads as null.
    /// </summary>
    [JsonProperty("density", NullValueHandling = NullValueHandling.Ignore)]
    public byte? Density { get; set; }

    [JsonProperty("trace_type", NullValueHandling = NullValueHandling.Ignore)]
    public string? TraceType { get; set; }

    [JsonProperty("border_width_in_mm", NullValueHandling = NullValueHandling.Ignore)]
    public long? BorderWidthInMm { get; set; }

    [JsonProperty("border_density", NullValueHandling = NullValueHandling.Ignore)]
    public byte? BorderDensity { get; set; }

    [JsonProperty("run_length_in_mm", NullValueHandling = NullValueHandling.Ignore)]
    public float? RunLengthInMm { get; set; }
}

public class Preprocessing
{
    /// <summary>
    /// This property is not nullable, so a missing function key leaves the default, Blur.
    /// </summary>
    [JsonProperty("function")]
    public Function Function { get; set; }

    [JsonProperty("parameters")]
    public PreprocessingParameters? Parameters { get; set; }
}

public class PreprocessingParameters
{
    [JsonProperty("size", NullValueHandling = NullValueHandling.Ignore)]
    public float? Size { get; set; }

    /// <summary>
    /// Typed as object, so Newtonsoft stores whatever token arrives (a long, double, string or
    /// JObject), and readers must check the type.
    /// </summary>
    [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
    public object? Value { get; set; }

    [JsonProperty("thickness", NullValueHandling = NullValueHandling.Ignore)]
    public int? Thickness { get; set; }

    // Monochrome step: how the photo is turned into the black-and-white stitch matrix.
    [JsonProperty("image_format", NullValueHandling = NullValueHandling.Ignore)]
    public ImageFormat? ImageFormat { get; set; }

    [JsonProperty("color_threshold", NullValueHandling = NullValueHandling.Ignore)]
    public int? ColorThreshold { get; set; }

    [JsonProperty("threshold", NullValueHandling = NullValueHandling.Ignore)]
    public int? Threshold { get; set; }

    [JsonProperty("gradient", NullValueHandling = NullValueHandling.Ignore)]
    public int? Gradient { get; set; }

    [JsonProperty("edge_detector", NullValueHandling = NullValueHandling.Ignore)]
    public EdgeDetectEnum? EdgeDetector { get; set; }
}

/// <summary>
/// Blur has the integer value 0, the default for any Function property.
/// </summary>
public enum Function
{
    Blur,
    Erode,
    Invert,
    Threshold,
    Monochrome
}

public enum ImageFormat
{
    Halftone
}

public enum EdgeDetectEnum
{
    B1
}

/// <summary>
/// The stitch canvas as the Monochrome step leaves it, with the settings the stitch generation uses.
/// </summary>
public class PhotoForPreview
{
    /// <summary>
    /// ImageFormat and EdgeDetector each have one member, so their defaults, Halftone and B1, are
    /// also their only values.
    /// </summary>
    public ImageFormat ImageFormat { get; set; }
    public byte[]? ImageBytes { get; set; }
    public double ImageWidthMm { get; set; }
    public double ImageHeightMm { get; set; }
    public int ColorThreshold { get; set; }
    public int Threshold { get; set; }
    public int Gradient { get; set; }
    public EdgeDetectEnum EdgeDetector { get; set; }
}
