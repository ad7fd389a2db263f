/*
 * Gathers display properties of one picture file: pixel size read with System.Drawing, byte size
 * and modified date from its FileElement, and a short EXIF summary built as HTML paragraphs from
 * selected metadata tags. The constructor fills every field, falling back to zero dimensions when
 * the file cannot be loaded as an image. ToString formats the data as plain text lines and Details
 * as an HTML body, and both embed the EXIF summary.
 */
namespace velvetia.client {
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Text;
	using bedrock.util;
	using velvetia.protocol;
	using velvetia.util;

	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/PictureProperties.cs,v 1.4 2003/04/28 21:23:32 devuser Exp $")]
	public class PictureProperties {
		/// <summary>
		/// Numeric EXIF tag ids, matched against PropertyItem.Id in EXIFProperties.
		/// </summary>
		private enum EXIF {
			ImageWidth = 256,     ImageHeight = 257,
			BitsPerSample = 258,  Compression = 259,
			PixelComposition = 262,
			Orientation = 274,    SamplesPerPixel = 277,
			PlanarConfiguration = 284,
			SubSamplingRatioYtoC = 530,  YandCPositioning = 531,
			XResolution = 282,    YResolution = 283,
			ResolutionUnit = 296,
			StripOffsets = 273,   RowsPerStrip = 278,
			StripByteCounts = 279,
			JIFFStart = 513,      JIFFLength = 514,
			TransferFunction = 301,
			WhitePoint = 318,     PrimaryChromaticities = 319,
			ColorSpaceMatrixCoefficients = 529,
			ReferenceBlackAndWhite = 532,
			DateTime = 306,       ImageDescription = 270,
			EquipmentMake = 271,  EquipmentModel = 272,
			Software = 305,       Artist = 315,
			Copyright = 33432,    ExifVersion = 36864,
			FlashPixVersion = 40960,
			ColorSpace = 40961,
			ComponentsConfiguration = 37121,     CompressedBitsPerPixel=37121,
			PixelXDimension = 40962,      PixelYDimension = 40963,
			MakerNote = 37500,     UserComment = 37510,
			RelatedSoundFile = 40964,
			DateTimeOriginal = 36867,      DateTimeDigitized = 36868,
			DateTimeSubSeconds =  37520,     DateTimeOriginalSubSeconds = 37521,
			DateTimeDigitizedSubSeconds = 37522,
			ExposureTime = 33434,       FNumber = 33437,
			ExposureProgram = 34850,
			SpectralSensitivity = 34852,   ISOSpeedRating = 34855,
			OptoelectricConversionFactor = 34856,
			ShutterSpeed = 37377,      Aperture = 37378,
			Brightness = 37379,        ExposureBias = 37380,
			MaxAperture = 37381,       SubjectDistance = 37382,
			MeteringMode = 37383,      LightSource = 37384,
			Flash = 37385,             FocalLength = 37386,
			FlashEnergy = 41483,       SpatialFrequencyResponse = 41484,
			FocalPlaneXResolution = 41486,
			FocalPlaneYResolution = 41487,
			FocalPlaneResolutionUnit = 41488,  SubjectLocation = 41492,
			ExposureIndex = 41493,     SensingMethod = 41495,
			FileSource = 41728,        SceneType = 41729,
			CFAPattern = 41730,
			LuminanceTable = 20624,    ChrominanceTable = 20625,
			IDFInteroperabilityPointer = 40965
		}

		static ASCIIEncoding encoding = new ASCIIEncoding();

		public int Width;
		public int Height;
		public long Size;
		/// <summary>
		/// Holds the HTML paragraphs built by EXIFProperties; it stays empty if no handled tag is
		/// found or loading fails before the summary is assigned.
		/// </summary>
		public string EXIFString = "" ;
		private DateTime LastMod;
		public string filename = "" ;
		
		public PictureProperties(FileElement fe) {
			Bitmap bitmap = null;
			try { 
				// If this throws, filename is never set and stays empty, while the catch block
				// still copies size and date.
				bitmap = new Bitmap(fe.FullPath);
				filename = fe.Filename;
				EXIFProperties(bitmap);
				Size = fe.FileSize ;
				Width = bitmap.Width ;
				Height = bitmap.Height ;
				LastMod = fe.LastMod ;
				// A Bitmap opened from a path keeps the file locked until it is disposed, so it is
				// released as soon as the values are read.
				bitmap.Dispose() ;
				bitmap = null ;
			} catch(Exception e) {
				Log.Message("PictureProperties", e.ToString(), LogType.debug);
				if (bitmap != null) bitmap.Dispose();
				Size = fe.FileSize ;
				Width = 0 ;
				Height = 0 ;
				LastMod = fe.LastMod ;
			}
		}

		public override string ToString() {
			// Size/1024 is integer division, so 1536 bytes prints as 1 KB and anything under 1024
			// bytes as 0 KB. EXIFString is inserted as-is, markup included.
			return String.Format("{0}" +
				"\r\nDimensions: {1} x {2}" + 
				"\r\nSize: {3} KB" +
				"\r\nModified: {4}" +
				"\r\n\r\n{5}", 
				filename, 
				Width, Height, Size/1024,
				LastMod.ToShortDateString(), 
				EXIFString);
		}

		private string Wrap(string tag, string body) {
			// The body is not encoded here; callers pass text that is already encoded, or markup.
			return string.Format("<{0}>{1}</{0}>", tag, body);
		}

		private string Wrap(string tag, string body, string style) {
			return string.Format("<{0} style='{2}'>{1}</{0}>", tag, body, style);
		}

		public string Details {
			get{
				StringBuilder sb = new StringBuilder();
				sb.Append("<body>");
				// Only the filename needs encoding here; the EXIF values were encoded when their
				// paragraphs were built.
				sb.Append(Wrap("span", IO.XmlEncode(filename), "font-size:12pt") + "<br/>");
				sb.Append(Width + "x" + Height + "<br/>");
				sb.Append((Size / 1024) + " KB<br/>");
				sb.Append("<b>Modified:</b> " + LastMod.ToShortDateString() + "<br/>");
				sb.Append(EXIFString);
				sb.Append("</body>");
				
				return sb.ToString();
			}
		}

		private void AppendKeyValue(string label, string val, StringBuilder s) {
			// For example, label ISO and value 200 produce <p><b>ISO: </b>200</p>.
			s.Append(Wrap("p", Wrap("b", label + ": ") + val));
		}

		private void AppendProp(string label, PropertyItem prop, StringBuilder s) {
			AppendKeyValue(label, IO.XmlEncode(PropStr(prop)), s);
		}
	
		public void EXIFProperties (Image image)
		{
			// An image without metadata gives an empty array, so the summary stays empty.
			PropertyItem[] items = image.PropertyItems ;
			
			StringBuilder s = new StringBuilder() ;
			int x = 0 ;
			foreach(PropertyItem propItem in items) {
				x++ ;
				switch (propItem.Id) {
					// image description
					case (int) EXIF.ImageDescription :
						AppendProp("Description", propItem, s);
						break;
 
					// camera make
					case (int) EXIF.EquipmentMake :
						AppendProp("Camera Make", propItem, s);
						break;

					// EquipmentModel
					case (int) EXIF.EquipmentModel :
						AppendProp("Camera Model", propItem, s);
						break;
 
					// software
					case (int) EXIF.Software : 
						AppendProp("Software", propItem, s);
						break;

					// CreateTime
					case (int) EXIF.DateTime :
						AppendProp("Taken", propItem, s);
						break;

					// ISO speed
					case (int) EXIF.ISOSpeedRating :
						AppendProp("ISO", propItem, s);
						break;
					
					case (int) EXIF.UserComment :
						// Only ASCII-typed comments are shown; other encodings of this tag are
						// skipped.
						if (propItem.Type == 2) {
							AppendProp("Comment", propItem, s);
						}
						break;
					
					// Shutter Speed
					case (int) EXIF.ShutterSpeed : 
						int sNumNum=(BitConverter.ToInt32(propItem.Value, 0));
						int sNumDenom=(BitConverter.ToInt32(propItem.Value, 4));
						double shutterSpeed = - Math.Log(sNumNum / sNumDenom, 2);               
						break;
					
					// ApertureValue
					case (int) EXIF.Aperture : 
						uint apNum=BitConverter.ToUInt32(propItem.Value, 0);
						uint apDenom=BitConverter.ToUInt32(propItem.Value, 4);
						double apertureValue = 2 *  Math.Log(apNum / apDenom, 2);               
						break;
					
					// Flash
					case (int) EXIF.Flash :
						// Reads the first two value bytes as a number; only 0, 1 and 5 add a line,
						// and any other flash value adds nothing.
						switch(BitConverter.ToUInt16(propItem.Value, 0)){
							case 0x0:
								AppendKeyValue("Flash", "No Flash", s);
								break;
							case 0x1:
								AppendKeyValue("Flash", "Flash Fired", s);
								break;
							case 0x5:
								AppendKeyValue("Flash", "Strobe Return Not Detected", s);
								break;
						}
						break;
				}
			}

			EXIFString = s.ToString() ;
		}
		
		/// <summary>
		/// Turns a property value into text: type 2 yields its ASCII text and type 3 its first
		/// 16-bit number. The other listed types give an empty string, and any unlisted type gives
		/// a note with its type number.
		/// </summary>
		private string PropStr(PropertyItem prop) {
			string strVal = "";
			switch (prop.Type) {
				case 1: // byte array
					break;
				case 2: // ASCII
					// The text ends with a single null, which is dropped.
					strVal = strVal + encoding.GetString(prop.Value).TrimEnd('\0');
					break;
				case 3: // short
					strVal = strVal + "" + BitConverter.ToUInt16(prop.Value, 0);
					break;
				case 4: // long
					break;
				case 5: // ulong (offset)
					break;
				case 6: // sbyte
					break;
				case 7: // undefined
					break;
				case 8: // sshort
					break;
				case 9: // slong
					break;
				case 10: // rational (offset) unsigned
					break;
				default :
					strVal = strVal + "Prop Type was: " + prop.Type;
					break;
			}
			return strVal;
		}
	}
}
