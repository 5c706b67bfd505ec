/*
 * Holds camera settings read from XML. Near and far planes stay as strings, while position,
 * look-at point and the horizontal and vertical ranges are stored as vectors and exchanged with
 * the serializer through encoded string attributes.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat
{
  public class MLCConfigV2CameraSettings
  {
    /// <summary>
    /// XmlSerializer runs this constructor before it applies attributes, so any attribute missing
    /// from the XML keeps these defaults. The defaults go through the string properties, so they
    /// pass the same decoders as loaded values. As written here, horizontal defaults to -360 and
    /// 360, and vertical to -90 and 90.
    /// </summary>
    public MLCConfigV2CameraSettings()
    {
      NearPlane = "0.3";
      FarPlane = "1000";
      PosAsString = "0/10/10";
      LookAtAsString = "0/0/0";
      HorizontalRangeAsString = "-360/360";
      VerticalRangeAsString = "-90/90";
    }

    [XmlAttribute("nearPlane")]
    public string NearPlane { get; set; }

    [XmlAttribute("farPlane")]
    public string FarPlane { get; set; }

    [XmlAttribute("pos")]
    public string PosAsString {
      get {
        return DataFormatLoaderUtils.EncodeVector3(Pos);
      }
      set {
        Pos = DataFormatLoaderUtils.DecodeVector3(value);
      }
    }
    [XmlIgnore]
    public Vector3 Pos { get; set; }

    [XmlAttribute("lookat")]
    public string LookAtAsString {
      get {
        return DataFormatLoaderUtils.EncodeVector3(LookAt);
      }
      set {
        LookAt = DataFormatLoaderUtils.DecodeVector3(value);
      }
    }
    [XmlIgnore]
    public Vector3 LookAt { get; set; }

    [XmlAttribute("horizontalRange")]
    public string HorizontalRangeAsString {
      get {
        return DataFormatLoaderUtils.EncodeVector2(HorizontalRange);
      }
      set {
        HorizontalRange = DataFormatLoaderUtils.DecodeVector2(value);
      }
    }
    [XmlIgnore]
    public Vector2 HorizontalRange { get; set; }

    [XmlAttribute("verticalRange")]
    public string VerticalRangeAsString {
      get {
        return DataFormatLoaderUtils.EncodeVector2(VerticalRange);
      }
      set {
        VerticalRange = DataFormatLoaderUtils.DecodeVector2(value);
      }
    }
    [XmlIgnore]
    public Vector2 VerticalRange { get; set; }
  }
}
