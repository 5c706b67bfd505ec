/*
 * Describes one action point of a view for XML serialization. Position and rotation are held as
 * Vector3 values and reach the serializer through string attributes that encode and decode them;
 * the other attributes are plain strings plus a float scale. CreateFromTemplate builds a
 * parameter-substituted copy via Copy and leaves the template itself unchanged.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.DataFormat
{

  public class MLCConfigV2ActionPoint
  {
    [XmlAttribute("id")]
    public string Id { get; set; }

    /// <summary>
    /// The serializer reads and writes this string form, and setting it decodes straight into Pos,
    /// so the attribute and Pos never diverge.
    /// </summary>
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

    [XmlAttribute("rot")]
    public string RotAsString {
      get {
        return DataFormatLoaderUtils.EncodeVector3(Rot);
      }
      set {
        Rot = DataFormatLoaderUtils.DecodeVector3(value);
      }
    }
    [XmlIgnore]
    public Vector3 Rot { get; set; }

    [XmlAttribute("scale")]
    public float Scale { get; set; }

    [XmlAttribute("action")]
    public string Action { get; set; }

    [XmlAttribute("actionparameter")]
    public string ActionParameter { get; set; }

    [XmlAttribute("modelref")]
    public string ModelRef { get; set; }

    [XmlAttribute("icon")]
    public string IconId { get; set; }

    [XmlAttribute("label")]
    public string Label { get; set; }

    [XmlAttribute("history")]
    public string History { get; set; }

    /// <summary>
    /// Copies field by field. Strings are immutable and Vector3 is a struct, so editing the copy
    /// never alters this instance. Pos and Rot are assigned directly rather than through their
    /// string forms.
    /// </summary>
    public MLCConfigV2ActionPoint Copy()
    {
      return new MLCConfigV2ActionPoint
      {
        Id = Id,
        Action = Action,
        ActionParameter = ActionParameter,
        History = History,
        IconId = IconId,
        Label = Label,
        ModelRef = ModelRef,
        Pos = Pos,
        Rot = Rot,
        Scale = Scale
      };
    }

    public MLCConfigV2ActionPoint CreateFromTemplate(List<MLCConfigV2TemplateParameter> parameters)
    {
      MLCConfigV2ActionPoint actionPointCopy = Copy();
      // Leaves null fields null instead of calling Replace on them.
      Func<string, string, string, string> replaceParameters =
        (param, key, value) => param == null ? param : param.Replace(key, value);
      foreach (MLCConfigV2TemplateParameter parameter in parameters)
      {
        // A placeholder is the key in square brackets. For example, key room with value Kitchen
        // turns the label "Go to [room]" into "Go to Kitchen". Parameters apply in list order to
        // Id, Action, ActionParameter, IconId, Label and ModelRef, while History, Pos, Rot and
        // Scale stay as copied. The list must not be null.
        string key = "[" + parameter.Key + "]";
        string value = parameter.Value;
        actionPointCopy.Id = replaceParameters(actionPointCopy.Id, key, value);
        actionPointCopy.Action = replaceParameters(actionPointCopy.Action, key, value);
        actionPointCopy.ActionParameter = replaceParameters(actionPointCopy.ActionParameter, key, value);
        actionPointCopy.IconId = replaceParameters(actionPointCopy.IconId, key, value);
        actionPointCopy.Label = replaceParameters(actionPointCopy.Label, key, value);
        actionPointCopy.ModelRef = replaceParameters(actionPointCopy.ModelRef, key, value);
      }
      return actionPointCopy;
    }

  }
}
