/*
 * Settings for drawing a graph as a tree. Colors, spacing and camera direction are held as Unity
 * types and exposed to XML through string attributes that DataFormatLoaderUtils encodes and
 * decodes. Booleans, floats and image names map directly. The constructor fills defaults that stay
 * in effect for every attribute the XML omits.
 */
using JetBrains.Annotations;
using UnityEngine;
using System.Xml.Serialization;

namespace Lorsavo.MagicLens.MLC.DataFormat
{
  public class MLCConfigV2TreeRenderer : MLCConfigV2GraphRenderer
  {
    /// <summary>
    /// XmlSerializer needs this public parameterless constructor and calls it before setting
    /// attributes, so these values act as the fallbacks.
    /// </summary>
    public MLCConfigV2TreeRenderer()
    {
      // Despite its name this is an opaque dark grey, RGB 64/64/64 at alpha 255. Blackish below is
      // the same grey at alpha 0x28 (40 of 255), so both connection ends default to one faint
      // grey.
      Color black    = new Color32(0x40, 0x40, 0x40, 0xFF);
      Color blackish = new Color32(0x40, 0x40, 0x40, 0x28);
      BackgroundColor     = Color.white;
      NodeColor           = black;
      LabelColor          = black;
      ConnectionColorStart = blackish;
      ConnectionColorEnd   = blackish;
      ConnectionWidth     = 0.07f;
      Spacing             = new Vector3(4f, 0, 2f);
      Distance            = 15f;
      CameraDirection     = new Vector3(0, 3f, -13f);
    }

    
    /// <summary>
    /// Not set in the constructor, so depth of field stays off unless the XML enables it.
    /// </summary>
    [XmlAttribute("enabledepthoffield")]
    public bool EnableDepthOfField { get; set; }
    
    /// <summary>
    /// Each AsString property is the serialized form of the typed property beside it. Setting the
    /// string decodes into the typed value, and getting it re-encodes the current value, so code
    /// should edit the Color or Vector3 property.
    /// </summary>
    [XmlAttribute("backgroundcolor")]
    public string BackgroundColorAsString {
      get {
        return DataFormatLoaderUtils.EncodeColor(BackgroundColor);
      }
      set {
        BackgroundColor = DataFormatLoaderUtils.DecodeColor(value);
      }
    }
    [XmlIgnore]
    public Color BackgroundColor { get; set; }

    [XmlAttribute("backgroundimage")]
    public string BackgroundImage { get; set; }

    [XmlAttribute("nodeimage")]
    public string NodeImage { get; set; }

    [XmlAttribute("nodecolor")]
    public string NodeColorAsString {
      get {
        return DataFormatLoaderUtils.EncodeColor(NodeColor);
      }
      set {
        NodeColor = DataFormatLoaderUtils.DecodeColor(value);
      }
    }
    [XmlIgnore]
    public Color NodeColor { get; set; }

    [XmlAttribute("labelcolor")]
    public string LabelColorAsString {
      get {
        return DataFormatLoaderUtils.EncodeColor(LabelColor);
      }
      set {
        LabelColor = DataFormatLoaderUtils.DecodeColor(value);
      }
    }
    [XmlIgnore]
    public Color LabelColor { get; set; }

    [XmlAttribute("connectioncolorstart")]
    public string ConnectionColorStartAsString {
      get {
        return DataFormatLoaderUtils.EncodeColor(ConnectionColorStart);
      }
      set {
        ConnectionColorStart = DataFormatLoaderUtils.DecodeColor(value);
      }
    }
    [XmlIgnore]
    public Color ConnectionColorStart { get; set; }

    [XmlAttribute("connectioncolorend")]
    public string ConnectionColorEndAsString {
      get {
        return DataFormatLoaderUtils.EncodeColor(ConnectionColorEnd);
      }
      set {
        ConnectionColorEnd = DataFormatLoaderUtils.DecodeColor(value);
      }
    }
    [XmlIgnore]
    public Color ConnectionColorEnd { get; set; }

    [XmlAttribute("connectionwidth")]
    public float ConnectionWidth { get; set; }

    [XmlAttribute("cameradirection")]
    public string CameraDirectionAsString {
      get {
        return DataFormatLoaderUtils.EncodeVector3(CameraDirection);
      }
      set {
        CameraDirection = DataFormatLoaderUtils.DecodeVector3(value);
      }
    }
    [XmlIgnore]
    public Vector3 CameraDirection { get; set; }

    [XmlAttribute("spacing")]
    public string SpacingAsString {
      get {
        return DataFormatLoaderUtils.EncodeVector3(Spacing);
      }
      set {
        Spacing = DataFormatLoaderUtils.DecodeVector3(value);
      }
    }
    [XmlIgnore]
    public Vector3 Spacing { get; set; }

    [XmlAttribute("distance")]
    public float Distance { get; set; }
  }
}
