/*
 * Maps the XML app configuration with root element mlc onto plain objects for
 * System.Xml.Serialization.XmlSerializer. The serializer builds each class through its
 * parameterless constructor and then assigns only the attributes and elements present in the
 * document, so values set in constructors act as defaults for omitted ones. Unity vectors,
 * quaternions and colours are not serialized directly: each is paired with a string property that
 * converts through DataFormatLoaderUtils, while the typed property is marked XmlIgnore. Lists
 * holding several element names pick the subclass to create from the element name. Focus and pano
 * points can be cloned as templates, with bracketed parameter keys substituted in their
 * identifying strings.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.DataFormat;

namespace Lorsavo.MagicLens.MLC.DataFormat{

	//
	// Root class of the MLC app configuration
	//
	[XmlRoot("mlc")]
	public class MLCConfigV2
	{
		/// <summary>
		/// Read as an int by the serializer, so non-integer text in the version attribute makes
		/// deserialization fail rather than defaulting to 0.
		/// </summary>
		[XmlAttribute("version")]
		public int Version { get; set; }

		[XmlElement("user")]
		public string UserId { get; set; }

		[XmlElement("settings")]
		public MLCConfigV2Settings Settings { get; set; }

		[XmlElement("usernickname")]
		public string UserNickname { get; set; }

		[XmlElement("livestreamhost")]
		public string LivestreamHost { get; set; }

		[XmlElement("togglevideo")]
		public string ToggleVideoLink { get; set; }

		[XmlElement("logo")]
		public MLCConfigV2Logo Logo { get; set; }

		[XmlElement("languages")]
		public MLCConfigV2Languages Languages { get; set; }

		[XmlElement("trackingconfigid")]
		public string TrackingConfigId { get; set; }

		[XmlElement("headermenu")]
		public MLCConfigV2HeaderMenu HeaderMenu { get; set; }

		[XmlElement("magiclensmenu")]
		public MLCConfigV2MagicLensMenu MagicLensMenu { get; set; }

		[XmlElement("magiclensviewmenu")]
		public MLCConfigV2MLViewMenu MagicLensViewMenu { get; set; }

		[XmlElement("mainmenu")]
		public MLCConfigV2MainMenu MainMenu { get; set; }

		/// <summary>
		/// The element name of each child picks the subclass that is created; for example, a
		/// cullplane child becomes MLCConfigV2VisibilityControllerCullPlane. All three share the
		/// base list type, so readers must test the runtime type to reach subclass fields.
		/// </summary>
		[XmlArray("visibilitycontrollers")]
		[XmlArrayItem("cullplane", typeof(MLCConfigV2VisibilityControllerCullPlane))]
		[XmlArrayItem("instant", typeof(MLCConfigV2VisibilityControllerInstant))]
		[XmlArrayItem("movement", typeof(MLCConfigV2VisibilityControllerMovement))]
		public List<MLCConfigV2VisibilityController> VisibilityControllers;

		/// <summary>
		/// Like every list field on this class, it is not created by the constructor, so it stays
		/// null when the XML has no models element; readers must handle null as well as an empty
		/// list.
		/// </summary>
		[XmlArray("models")]
		[XmlArrayItem("model")]
		public List<MLCConfigV2Model> Models;

		[XmlArray("slideshows")]
		[XmlArrayItem("slideshow")]
		public List<MLCConfigV2Slideshow> Slideshows;

		[XmlArray("parameters")]
		[XmlArrayItem("param")]
		public List<MLCConfigV2Parameter> Parameters;

		[XmlArray("viewtemplates")]
		[XmlArrayItem("viewtemplate")]
		public List<MLCConfigV2View> ViewTemplates;

		[XmlArray("scenes")]
		[XmlArrayItem("scene")]
		public List<MLCConfigV2Scene> Scenes;

		[XmlArray("viewmenus")]
		[XmlArrayItem("menu")]
		public List<MLCConfigV2ViewMenu> Menus;

		[XmlArray("graphs")]
		[XmlArrayItem("graph")]
		public List<MLCConfigV2Graph> Graphs;

		/// <summary>
		/// Treerenderer and gridmenurenderer children become their own renderer subclasses inside
		/// one list, kept in document order, so a renderer is found by scanning rather than by
		/// type.
		/// </summary>
		[XmlArray("graphrenderers")]
		[XmlArrayItem("treerenderer", typeof(MLCConfigV2TreeRenderer))]
		[XmlArrayItem("gridmenurenderer", typeof(MLCConfigV2GridMenuRenderer))]
		public List<MLCConfigV2GraphRenderer> GraphRenderers;


		/// <summary>
		/// Only these four child objects are pre-created, so code can read, for example,
		/// Settings.ClearColor or HeaderMenu.Enable without a null check even when the XML omits
		/// those elements. Logo, Languages and MainMenu stay null unless present.
		/// </summary>
		public MLCConfigV2 ()
		{
			this.MagicLensMenu = new MLCConfigV2MagicLensMenu();
			this.HeaderMenu = new MLCConfigV2HeaderMenu();
			this.MagicLensViewMenu = new MLCConfigV2MLViewMenu();
			this.Settings = new MLCConfigV2Settings();
		}
	}

	public class MLCConfigV2Logo
	{
		[XmlText]
		public string Path { get; set; }

		[XmlAttribute("margin_left")]
		public float MarginLeft { get; set; }

		[XmlAttribute("margin_right")]
		public float MarginRight { get; set; }

		[XmlAttribute("margin_top")]
		public float MarginTop { get; set; }

		[XmlAttribute("margin_bottom")]
		public float MarginBottom { get; set; }

		[XmlAttribute("enablebackground")]
		public bool EnableBackground { get; set; }

		/// <summary>
		/// These defaults survive for any attribute the logo element leaves out. A logo element
		/// holding only a path gets margins of 10 left, 50 right, 10 top and 10 bottom, with the
		/// background enabled.
		/// </summary>
		public MLCConfigV2Logo()
		{
			MarginLeft = 10;
			MarginRight = 50;
			MarginTop = 10;
			MarginBottom = 10;
			EnableBackground = true;
		}
	}

	public class MLCConfigV2HeaderMenu
	{
		[XmlAttribute("enable")]
		public bool Enable { get; set; }

		public MLCConfigV2HeaderMenu()
		{
			// The header menu is shown unless the element exists and says enable false.
			Enable = true;
		}
	}

	public class MLCConfigV2MagicLensMenu
	{
		[XmlAttribute("enable")]
		public bool Enable { get; set; }


		[XmlAttribute("enableannotation")]
		public bool EnableAnnotation { get; set; }

		[XmlAttribute("enablesessionrecording")]
		public bool EnableSessionRecording { get; set; }

		[XmlAttribute("enablebreadcrumbs")]
		public bool EnableBreadcrumbs { get; set; }

		[XmlAttribute("enablefilebrowser")]
		public bool EnableFileBrowser { get; set; }

		[XmlAttribute("enablelanguagemenu")]
		public bool EnableLanguageMenu { get; set; }

		[XmlAttribute("enablepin")]
		public bool EnablePin { get; set; }

		[XmlAttribute("enableclosebuttononwin")]
		public bool EnableCloseButtonOnWin { get; set; }

		[XmlAttribute("enableclosebuttononios")]
		public bool EnableCloseButtonOnIOS { get; set; }

		[XmlAttribute("enableclosebuttononandroid")]
		public bool EnableCloseButtonOnAndroid { get; set; }


		/// <summary>
		/// With no attributes, the menu, file browser and language menu are on, and the close
		/// button shows only on Windows. Annotation, session recording, breadcrumbs and pin keep
		/// the bool default of false.
		/// </summary>
		public MLCConfigV2MagicLensMenu()
		{
			this.Enable = true;
			this.EnableFileBrowser = true;
			this.EnableLanguageMenu = true;


			EnableCloseButtonOnWin = true;
			EnableCloseButtonOnIOS = false;
			EnableCloseButtonOnAndroid = false;
		}
	}

	/*
	 * Settings
	 * 
	 * User specific settings.
	 * 
	 */
	public class MLCConfigV2Settings
	{
		/// <summary>
		/// Only the red, green and blue channels pass through the string. Decoding uses the
		/// three-argument Color constructor, which sets alpha to 1, so an alpha assigned to
		/// ClearColor in code is lost on a save-and-load round trip.
		/// </summary>
		[XmlAttribute("clearcolor")]
		public string ClearColorAsString { 
			get { 
				Vector3 cc = new Vector3(ClearColor.r, ClearColor.g, ClearColor.b);
				return DataFormatLoaderUtils.EncodeVector3(cc);
			}
			set {
				Vector3 cc = DataFormatLoaderUtils.DecodeVector3(value);
				ClearColor = new Color(cc.x, cc.y, cc.z);
			}
		}

		[XmlIgnore]
		public Color ClearColor { get; set; }



		[XmlAttribute("usefocuspointforward")]
		public bool UseFocusPointForward { get; set; }


		/// <summary>
		/// The enum is kept as its name string and parsed back on every read, so the getter costs
		/// an Enum.Parse each time. The setter stores ToString of a real member, so the stored text
		/// always parses once it has been set.
		/// </summary>
		[XmlAttribute("modelloadlevel")]
		public ModelLoadLevel ModelLoadLevel { get { return (ModelLoadLevel)Enum.Parse (typeof(ModelLoadLevel), modelLoadLevelAsString); } set { modelLoadLevelAsString = value.ToString(); } }
		private string modelLoadLevelAsString; 

		[XmlAttribute("renderstrategy")]
		public Lorsavo.MagicLens.Core.MLLayerStack.RenderStrategyType RenderStrategy { get { return (Lorsavo.MagicLens.Core.MLLayerStack.RenderStrategyType)Enum.Parse (typeof(Lorsavo.MagicLens.Core.MLLayerStack.RenderStrategyType), renderStrategyAsString); } set { renderStrategyAsString = value.ToString(); } }
		private string renderStrategyAsString; 

		/// <summary>
		/// These setters must run here so both backing strings are non-null. Without them, reading
		/// ModelLoadLevel or RenderStrategy on a fresh instance, or serializing one, would pass
		/// null to Enum.Parse and throw.
		/// </summary>
		public MLCConfigV2Settings()
		{
			ClearColor = Color.black;
			ModelLoadLevel = ModelLoadLevel.StartUp;
			RenderStrategy = Lorsavo.MagicLens.Core.MLLayerStack.RenderStrategyType.StaticBackground;
		}

	}

	/*
	 * ML view menu
	 * 
	 * parameters for the 'small' ml menu of the view
	 * 
	 */
	public class MLCConfigV2MLViewMenu
	{
		[XmlAttribute( "enableautoshowviewmenu" )]
		public bool EnableAutoShowViewMenu{ get; set; }


		public MLCConfigV2MLViewMenu()
		{
			// The small view menu does not open by itself unless the attribute sets it true.
			EnableAutoShowViewMenu = false;
		}
	}
	
	public class MLCConfigV2Languages
	{
		[XmlAttribute("default")]
		public string DefaultLanguage { get; set; }
		
		[XmlAttribute("dialog")]
		public bool UseLanguageDialog { get; set; }
		

		/// <summary>
		/// There is no wrapper element: each language element sits directly under languages and is
		/// collected in order. With no language element, the list stays null while DefaultLanguage
		/// and the dialog flag can still be set.
		/// </summary>
		[XmlElement("language")]
		public List<MLCConfigV2Language> Languages;
	}
	
	public class MLCConfigV2Language
	{		
		[XmlAttribute("code")]
		public string LanguageCode;
		
		[XmlAttribute("label")]
		public string LanguageLabel;
	}
	
	public class MLCConfigV2MainMenu
	{
		//when defined, the mainmenu is placed in a viewmenu with that specific id
		[XmlAttribute("menuref")]
		public string MenuRef { get; set; }
		
		//when defined, the mainmenu is based on a graph
		[XmlAttribute("graph")]
		public string Graph { get; set; }
		
		//when defined, the mainmenu is using the specified graphrenderer which lives in configData.GraphRenderers.
		[XmlAttribute("graphrenderer")]
		public string GraphRenderer { get; set; }
		
		/// <summary>
		/// Scenes are written as a scenes wrapper holding scene items, each naming a scene only by
		/// reference; this list is null when the wrapper is missing.
		/// </summary>
		[XmlArray("scenes")]
		[XmlArrayItem("scene")]
		public List<MLCConfigV2MainMenuScene> Scenes;
	}
	
	public class MLCConfigV2MainMenuScene
	{
		//if any of these are defined, the mainmenu is based on an array of available scenes
		[XmlAttribute("sceneref")]
		public string SceneRef { get; set; }
	}
	

	public class MLCConfigV2Model
	{
		[XmlAttribute("id")]
		public string Id { get; set; }
		
		[XmlAttribute("assetbundlepath")]
		public string AssetBundlePath { get; set; }

		[XmlAttribute("modelpath")]
		public string ModelPath { get; set; }
		
		/// <summary>
		/// Position round-trips through DataFormatLoaderUtils. A missing pos attribute leaves the
		/// constructor's zero vector in place.
		/// </summary>
		[XmlAttribute("pos")]
		public string PosAsString { get { return DataFormatLoaderUtils.EncodeVector3(Pos); } set { Pos = DataFormatLoaderUtils.DecodeVector3(value); } }
		[XmlIgnore]
		public Vector3 Pos { get; set; }
		
		[XmlAttribute("scale")]
		public string ScaleAsString { get { return DataFormatLoaderUtils.EncodeVector3(Scale); } set { Scale = DataFormatLoaderUtils.DecodeVector3(value); } }
		[XmlIgnore]
		public Vector3 Scale { get; set; }
		
		/// <summary>
		/// Rotation is read as Euler angles in degrees and stored as a quaternion. Writing it back
		/// emits Unity's eulerAngles, which lie between 0 and 360, so a Y angle of -90 is saved as
		/// 270. Mixed angles may return as a different but equivalent triple.
		/// </summary>
		[XmlAttribute("rot")]
		public string RotAsString { get { return DataFormatLoaderUtils.EncodeVector3(Rot.eulerAngles); } set { Vector3 ea = DataFormatLoaderUtils.DecodeVector3(value); Rot = Quaternion.Euler(ea);} }
		[XmlIgnore]
		public Quaternion Rot { get; set; }
		
		[XmlAttribute( "type" )]
		public string ModelType { get; set; }
		
		[XmlAttribute( "visibilitycontrollerid" )]
		public string VisibilityControllerId { get; set; }
		
		/// <summary>
		/// The defaults give a neutral transform: origin, identity rotation and unit scale. A model
		/// without pos, rot or scale is placed unchanged, and AssetBundlePath is an empty string
		/// rather than null when omitted.
		/// </summary>
		public MLCConfigV2Model()
		{
			AssetBundlePath = string.Empty;
			Pos = UnityEngine.Vector3.zero;
			Rot = UnityEngine.Quaternion.identity;
			Scale = UnityEngine.Vector3.one;
		}
	}
	
	/// <summary>
	/// Id and Name are shared by focus and pano points, which is why both CreateFromTemplate
	/// methods can substitute parameters into them.
	/// </summary>
	public class MLCConfigV2ViewPoint
	{
		[XmlAttribute("id")]
		public string Id { get; set; }

		[XmlAttribute("name")]
		public string Name { get; set; }
	}
	
	public class MLCConfigV2Focuspoint : MLCConfigV2ViewPoint
	{
		
		[XmlAttribute( "pos" )]
		public string PosAsString { get { return DataFormatLoaderUtils.EncodeVector3(Pos); } set { Pos = DataFormatLoaderUtils.DecodeVector3(value); } }
		[XmlIgnore]
		public Vector3 Pos { get; set; }
		
		[XmlAttribute( "rot" )]
		public string RotAsString { get { return DataFormatLoaderUtils.EncodeVector3(Rot.eulerAngles); } set { Vector3 ea = DataFormatLoaderUtils.DecodeVector3(value); Rot = Quaternion.Euler(ea);} }
		[XmlIgnore]
		public Quaternion Rot { get; set; }
		
		
		[XmlAttribute( "modelref" )]
		public string ModelRef { get; set; }
		
		[XmlAttribute( "screencoverage" )]
		public float ScreenCoverage { get; set; }
		
		[XmlAttribute( "screendistance" )]
		public float ScreenDistance { get; set; }

		/// <summary>
		/// No constructor sets the range, so an omitted horizontalRange gives Vector2.zero, and
		/// that zero is written back when the point is serialized.
		/// </summary>
		[XmlAttribute ("horizontalRange")]
		public string HorizontalRangeAsString { get { return DataFormatLoaderUtils.EncodeVector2(HorizontalRange); } set { HorizontalRange = DataFormatLoaderUtils.DecodeVector2(value); } }
		[XmlIgnore]
		public Vector2 HorizontalRange { get; set; }
		
		[XmlAttribute( "verticalRange" )]
		public string VerticalRangeAsString { get { return DataFormatLoaderUtils.EncodeVector2(VerticalRange); } set { VerticalRange = DataFormatLoaderUtils.DecodeVector2(value); } }
		[XmlIgnore]
		public Vector2 VerticalRange { get; set; }

		/// <summary>
		/// Every copied member is a string or a Unity struct, so the clone shares no mutable state
		/// with the source; editing the copy leaves the template as it was.
		/// </summary>
		public MLCConfigV2Focuspoint Copy()
		{
			return new MLCConfigV2Focuspoint() {
				Id = Id,
				Name = Name,
				Pos = Pos,
				Rot = Rot,
				ModelRef = ModelRef,
				ScreenCoverage = ScreenCoverage,
				ScreenDistance = ScreenDistance,
				HorizontalRange = HorizontalRange,
				VerticalRange = VerticalRange
			};
		}

		/// <summary>
		/// Clones the point, then for each parameter in list order replaces every "[Key]" in Id,
		/// Name and ModelRef with its Value. For example, Id "fp_[room]" with Key room and Value 2
		/// gives "fp_2". Later parameters see the text produced by earlier ones, null strings stay
		/// null, and a null list throws in the foreach.
		/// </summary>
		public MLCConfigV2Focuspoint CreateFromTemplate(List<MLCConfigV2TemplateParameter> parameters)
		{
			MLCConfigV2Focuspoint p = Copy();
			Func<string, string, string, string> replaceParameters = delegate(string param,string key,string value){ return (param != null) ? param.Replace(key, value) : param; };
			foreach (MLCConfigV2TemplateParameter parameter in parameters)
			{
				string key = "["+parameter.Key+"]";
				string value = parameter.Value;
				p.Id = replaceParameters(p.Id, key, value);
				p.Name = replaceParameters(p.Name, key, value);
				p.ModelRef = replaceParameters(p.ModelRef, key, value);
			}
			return p;
		}
	}
	
	public class MLCConfigV2PanoPoint : MLCConfigV2ViewPoint
	{
		[XmlAttribute( "pos" )]
		public string PosAsString { get { return DataFormatLoaderUtils.EncodeVector3(Pos); } set { Pos = DataFormatLoaderUtils.DecodeVector3(value); } }
		[XmlIgnore]
		public Vector3 Pos { get; set; }
		
		[XmlAttribute( "modelref" )]
		public string ModelRef { get; set; }
		
		[XmlAttribute( "radius" )]
		public float Radius { get; set; }
		
		[XmlAttribute( "height" )]
		public float Height { get; set; }
		
		[XmlAttribute( "startrotation" )]
		public float StartRotation { get; set; }

		[XmlAttribute ("horizontalRange")]
		public string HorizontalRangeAsString { get { return DataFormatLoaderUtils.EncodeVector2(HorizontalRange); } set { HorizontalRange = DataFormatLoaderUtils.DecodeVector2(value); } }
		[XmlIgnore]
		public Vector2 HorizontalRange { get; set; }

		/// <summary>
		/// Same cloning as the focus point, without a rotation or vertical range, since a pano
		/// point has neither.
		/// </summary>
		public MLCConfigV2PanoPoint Copy()
		{
			return new MLCConfigV2PanoPoint() {
				Id = Id,
				Name = Name,
				Pos = Pos,
				ModelRef = ModelRef,
				Radius = Radius,
				Height = Height,
				StartRotation = StartRotation,
				HorizontalRange = HorizontalRange,
			};
		}

		/// <summary>
		/// Substitution works exactly as for focus points, touching only Id, Name and ModelRef.
		/// Position, radius, height, start rotation and range are copied unchanged.
		/// </summary>
		public MLCConfigV2PanoPoint CreateFromTemplate(List<MLCConfigV2TemplateParameter> parameters)
		{
			MLCConfigV2PanoPoint p = Copy();
			Func<string, string, string, string> replaceParameters = delegate(string param,string key,string value){ return (param != null) ? param.Replace(key, value) : param; };
			foreach (MLCConfigV2TemplateParameter parameter in parameters)
			{
				string key = "["+parameter.Key+"]";
				string value = parameter.Value;
				p.Id = replaceParameters(p.Id, key, value);
				p.Name = replaceParameters(p.Name, key, value);
				p.ModelRef = replaceParameters(p.ModelRef, key, value);
			}
			return p;
		}
	}

	public class MLCConfigV2Slideshow
	{ 
		[XmlAttribute("id")]
		public string Id { get; set; }
		
		[XmlAttribute("name")]
		public string Name { get; set; }
		
		/// <summary>
		/// Page elements repeat directly under slideshow, with no wrapper, and keep their document
		/// order.
		/// </summary>
		[XmlElement("page")]
		public List<MLCConfigV2SlideshowPage> Pages;
	}
	
	public class MLCConfigV2SlideshowPage
	{
		[XmlElement("row")]
		public List<MLCConfigV2SlideshowPageRow> Rows;
	}
	
	/// <summary>
	/// Text, image and video children sit directly in a row, each element name creating its
	/// subclass. Document order is kept, so a row can interleave kinds.
	/// </summary>
	public class MLCConfigV2SlideshowPageRow
	{
		//text, images, videos
		[XmlElement("text", typeof(MLCConfigV2SlideshowPageItemText))]
		[XmlElement("image", typeof(MLCConfigV2SlideshowPageItemImage))]
		[XmlElement("video", typeof(MLCConfigV2SlideshowPageItemVideo))]
		public List<MLCConfigV2SlideshowPageItem> Items;
	}

	public class MLCConfigV2VideoBookmark
	{
		[XmlAttribute("time")]
		public float Time { get; set; }
	}
	
	/// <summary>
	/// An empty base that exists only as the shared item type for a row's mixed list.
	/// </summary>
	public class MLCConfigV2SlideshowPageItem
	{
	}
	
	public class MLCConfigV2SlideshowPageItemText : MLCConfigV2SlideshowPageItem
	{
		[XmlText]
		public string Value { get; set; }
	}
	
	public class MLCConfigV2SlideshowPageItemVideo : MLCConfigV2SlideshowPageItem
	{
		[XmlAttribute("src")]
		public string Src { get; set; }
		
		[XmlAttribute("loop")]
		public bool Loop { get; set; }
		
		/// <summary>
		/// Bookmarks need a bookmarks wrapper with bookmark items; a video without one has a null
		/// list.
		/// </summary>
		[XmlArray("bookmarks")]
		[XmlArrayItem("bookmark")]
		public List<MLCConfigV2VideoBookmark> Bookmarks;
	}
	
	public class MLCConfigV2SlideshowPageItemImage : MLCConfigV2SlideshowPageItem
	{
		[XmlAttribute("src")]
		public string Src { get; set; }
	}
	
	public class MLCConfigV2VisibilityController
	{
		[XmlAttribute( "id" )]
		public string Id { get; set; }
		
		[XmlAttribute( "type" )]
		public string Type { get; set; }
		
		/// <summary>
		/// Delays, like the durations and glow values below, are kept as raw text; the XML layer
		/// does no numeric check on them.
		/// </summary>
		[XmlAttribute( "delayin" )]
		public string DelayIn { get; set; }
		
		[XmlAttribute( "delayout" )]
		public string DelayOut { get; set; }
	}
	
	public class MLCConfigV2VisibilityControllerInstant : MLCConfigV2VisibilityController
	{
	}
	
	public class MLCConfigV2VisibilityControllerCullPlane : MLCConfigV2VisibilityController
	{
		[XmlAttribute( "duration" )]
		public string Duration { get; set; }
		
		[XmlAttribute( "usesharedmaterial" )]
		public bool UseSharedMaterial { get; set; }
		
		[XmlAttribute( "glowsize" )]
		public string GlowSize { get; set; }
		
		[XmlAttribute( "glowpower" )]
		public string GlowPower { get; set; }
		
		/// <summary>
		/// As with ClearColor, only RGB is stored, and decoding produces alpha 1.
		/// </summary>
		[XmlAttribute( "glowcolor" )]
		public string GlowColorAsString { get { return DataFormatLoaderUtils.EncodeVector3(new Vector3(GlowColor.r, GlowColor.g, GlowColor.b)); } set { Vector3 c = DataFormatLoaderUtils.DecodeVector3(value); GlowColor = new Color(c.x, c.y, c.z); } }
		[XmlIgnore]
		public Color GlowColor { get; set; }
		
		[XmlElement("startplane")]
		public MLCConfigV2Plane StartPlane { get; set; }
		
		[XmlElement("endplane")]
		public MLCConfigV2Plane EndPlane { get; set; }
	}
	
	public class MLCConfigV2VisibilityControllerMovement : MLCConfigV2VisibilityController
	{
		[XmlAttribute( "duration" )]
		public string Duration { get; set; }
		
		/// <summary>
		/// Positions and rotations here are plain Vector3 values, not quaternions, so they
		/// round-trip as decoded with no Euler normalization.
		/// </summary>
		[XmlAttribute( "startposition" )]
		public string StartPositionAsString { get { return DataFormatLoaderUtils.EncodeVector3(new Vector3(StartPosition.x, StartPosition.y, StartPosition.z)); } set { Vector3 c = DataFormatLoaderUtils.DecodeVector3(value); StartPosition = new UnityEngine.Vector3(c.x, c.y, c.z); } }
		[XmlIgnore]
		public Vector3 StartPosition { get; set; }
		
		[XmlAttribute( "startrotation" )]
		public string StartRotationAsString { get { return DataFormatLoaderUtils.EncodeVector3(new Vector3(StartRotation.x, StartRotation.y, StartRotation.z)); } set { Vector3 c = DataFormatLoaderUtils.DecodeVector3(value); StartRotation = new UnityEngine.Vector3(c.x, c.y, c.z); } }
		[XmlIgnore]
		public Vector3 StartRotation { get; set; }
		
		[XmlAttribute( "endposition" )]
		public string EndPositionAsString { get { return DataFormatLoaderUtils.EncodeVector3(new Vector3(EndPosition.x, EndPosition.y, EndPosition.z)); } set { Vector3 c = DataFormatLoaderUtils.DecodeVector3(value); EndPosition = new UnityEngine.Vector3(c.x, c.y, c.z); } }
		[XmlIgnore]
		public Vector3 EndPosition { get; set; }
		
		[XmlAttribute( "endrotation" )]
		public string EndRotationAsString { get { return DataFormatLoaderUtils.EncodeVector3(new Vector3(EndRotation.x, EndRotation.y, EndRotation.z)); } set { Vector3 c = DataFormatLoaderUtils.DecodeVector3(value); EndRotation = new UnityEngine.Vector3(c.x, c.y, c.z); } }
		[XmlIgnore]
		public Vector3 EndRotation { get; set; }
	}
	
	public class MLCConfigV2Plane
	{
		[XmlAttribute( "pos" )]
		public string PosAsString { get { return DataFormatLoaderUtils.EncodeVector3(Pos); } set { Pos = DataFormatLoaderUtils.DecodeVector3(value); } }
		[XmlIgnore]
		public Vector3 Pos { get; set; }
		
		/// <summary>
		/// The normal is normalized both when read and when written, so a decoded (0,2,0) is stored
		/// as (0,1,0). A zero vector stays zero, because Unity's normalized returns zero for
		/// near-zero input.
		/// </summary>
		[XmlAttribute( "normal" )]
		public string NormalAsString { get { return DataFormatLoaderUtils.EncodeVector3(Normal.normalized); } set { Normal = DataFormatLoaderUtils.DecodeVector3(value).normalized; } }
		[XmlIgnore]
		public Vector3 Normal { get; set; }
	}
	
	
	public class MLCConfigV2Scene
	{
		[XmlAttribute("thumb")]
		public string Thumb { get; set; }
		
		[XmlAttribute("id")]
		public string Id { get; set; }
		
		[XmlAttribute("name")]
		public string Name { get; set; }
		
		[XmlAttribute("trackername")]
		public string TrackerName { get; set; }

		[XmlAttribute ("targetlostimage")]
		public string TargetLostImage { get; set; }

		[XmlAttribute ("defaultview")]
		public string DefaultView { get; set; }
		
		[XmlAttribute ("loadasync")]
		public bool LoadAsync { get; set; }

		/// <summary>
		/// Camera settings stay null when the scene has no camerasettings element, as do the lists
		/// below when their wrappers are missing.
		/// </summary>
		[XmlElement("camerasettings")]
		public MLCConfigV2CameraSettings CameraSettings;
		

		[XmlArray("targets")]
		[XmlArrayItem("targetref")]
		public List<MLCConfigV2TargetRef> TargetRefs;

		[XmlArray("parameters")]
		[XmlArrayItem("param")]
		public List<MLCConfigV2Parameter> Parameters;

		[XmlArray("views")]
		[XmlArrayItem("view")]
		public List<MLCConfigV2View> Views;
		
	}
}
