using System;
namespace Mivatia.AnalyzIRFileSDK {
		/// <summary>
		/// Singleton holder for format conversions; the static constructor creates the only
		/// instance, since the constructor is private.
		/// </summary>
		public sealed class Helper {
				#region 静态变量

				public static Helper Instance;

				#endregion

				#region 构造函数

				const float DEFAULT_MIN_SPAN = 4.0f;

				static Helper() {
						if (Instance==null) {
								Instance=new Helper();
						}
				}

				private Helper() {
				}

				#endregion

				#region 方法

				//---------------------------------------
				//创建局部热参数
				//---------------------------------------
				public Teltario.ThermalImageFile.LocalThermalParams CreateLocalThermalParams(MivatiaMarker value) {
						// Distance is fixed at 1.0 and the reflected temperature at 293.15 K (20
						// °C); only emissivity and the local flag come from the marker.
						Teltario.ThermalImageFile.LocalThermalParams result=new Teltario.ThermalImageFile.LocalThermalParams();
						result.Emissivity=value.Emissivity;
						result.Distance=1.0f;
						result.ReflTemp=293.15f;

						result.LocalParams=value.IndependentEmissivity;

						return result;
				}
				public Teltario.ThermalImageFile.Palette CreatePalette(IRFileSDK value) {
						//******************************************************************************************************
						//动态库使用的是动态库使用的调色板格式,与 OpenWB 使用的调色板格式不同,因而需要进行调色板数据格式转换
						//******************************************************************************************************
						NORVAVANPalette palette=NORVAVANPalettes.GetPalette(value.PalName);
						return ConvertNORVAVANPaletteToPalette(palette);
				}
				public Teltario.ThermalImageFile.Palette ConvertNORVAVANPaletteToPalette(NORVAVANPalette value) {
						// IndexOf returns -1 for an unknown name, so an unknown palette gets RefNo
						// 0 and the first known name gets 1.
						byte refNo=(byte)(NORVAVANPalettes.PaletteNames.IndexOf(value.Name)+1); //序号需要调整
						Teltario.ThermalImageFile.Palette result=new Teltario.ThermalImageFile.Palette();
						result.RefNo=refNo;
						result.Inverted=value.InvertedPalette;

						int noOfColors=value.Colors.Length;
						uint[] colors=new uint[noOfColors];

						uint color=0;
						for (int i=0;i<noOfColors;i++) {
								// Each colour is packed as R in the top byte, then G, then B, with
								// the low byte left zero; ConvertPaletteToNORVAVANPalette unpacks the
								// same layout.
								color=((uint)value.Colors[i].R)<<24|
											((uint)value.Colors[i].G)<<16|
											((uint)value.Colors[i].B)<<8;
								colors[i]=color;
						}
						result.Colors=colors;

						return result;
				}
				public NORVAVANPalette ConvertPaletteToNORVAVANPalette(Teltario.ThermalImageFile.Palette value) {
						//********************************************************************************************************
						//动态库使用的是动态库使用的调色板格式,与 OpenWB 使用的调色板格式不同,因而需要进行调色板数据格式转换
						//********************************************************************************************************
						NORVAVANPalette result=new NORVAVANPalette(NORVAVANPalettes.GetPalette(value.RefNo),true);

						int noOfColors=value.Colors.Length;
						System.Drawing.Color[] colors=new System.Drawing.Color[noOfColors];

						int r;
						int g;
						int b=0;

						for (int i=0;i<noOfColors;i++) {
								// The red byte is masked while still a uint, because 0xFF000000
								// does not fit in a positive int.
								r=(int)((value.Colors[i]&0xFF000000)>>24);
								g=((int)value.Colors[i]&0xFF0000)>>16;
								b=((int)value.Colors[i]&0xFF00)>>8; ;

								// Alpha is always set to 255, so any low byte in the packed value
								// is dropped.
								colors[i]=System.Drawing.Color.FromArgb(255,r,g,b);
						}
						result.Colors=colors;
						result.NoOfColors=noOfColors;

						return result;
				}
				public MivatiaMarker ConvertNORVAVANMarkerToMivatiaMarker(IRFileSDK.MarkerChunk value) {
						MivatiaMarker result;

						// Marker types without a case here give null, so callers must check the
						// result.
						switch (value.MarkerType) {
								case MivatiaMarkerType.Spot:
										result=new MivatiaSpotMarker(value.Name,value.IndependentEmissivity,value.Emissivity,(value as IRFileSDK.SpotMarkerChunk).Point);
										break;
								case MivatiaMarkerType.Rectangle:
										result=new MivatiaRectangleMarker(value.Name,value.IndependentEmissivity,value.Emissivity,(value as IRFileSDK.RectangleMarkerChunk).Rectangle);
										break;
								case MivatiaMarkerType.Ellipse:
										result=new MivatiaEllipseMarker(value.Name,value.IndependentEmissivity,value.Emissivity,(value as IRFileSDK.EllipseMarkerChunk).Rectangle);
										break;
								case MivatiaMarkerType.Polyline:
										result=new MivatiaPolylineMarker(value.Name,value.IndependentEmissivity,value.Emissivity,(value as IRFileSDK.PolylineMarkerChunk).Points);
										break;
								case MivatiaMarkerType.Polygon:
										result=new MivatiaPolygonMarker(value.Name,value.IndependentEmissivity,value.Emissivity,(value as IRFileSDK.PolygonMarkerChunk).Points);
										break;
								case MivatiaMarkerType.Delta:
										IRFileSDK.DeltaMarkerChunk deltaValue=value as IRFileSDK.DeltaMarkerChunk;
										result=new MivatiaDeltaMarker(value.Name,deltaValue.DeltaMarkerType,deltaValue.Marker1Name,deltaValue.Marker1TemperatureType,deltaValue.Marker2Name,deltaValue.Marker2TemperatureType,deltaValue.Temperature,deltaValue.Point);
										break;
								default:
										result=null;
										break;
						}

						return result;
				}
				//---------------------------------------
				//创建温度差参数
				//---------------------------------------
				public Teltario.ThermalImageFile.DeltaParams CreateDeltaParams(Teltario.ThermalImageFile.IThermalImageFile owner,MivatiaMarker norvavanMarker) {
						// norvavanMarker must be a MivatiaDeltaMarker; any other type leaves this null
						// and the next line throws.
						MivatiaDeltaMarker norvavanDeltaMarker=norvavanMarker as MivatiaDeltaMarker;

						Teltario.ThermalImageFile.DeltaParams result=new Teltario.ThermalImageFile.DeltaParams();
						result.SrcName=norvavanDeltaMarker.Marker1Name;

						if (norvavanDeltaMarker.Marker1TemperatureType==MivatiaTemperatureType.Avg) {
								result.SrcValueType=Teltario.ThermalImageFile.ValueType.TVAvg;
						}else if (norvavanDeltaMarker.Marker1TemperatureType==MivatiaTemperatureType.Max) {
								result.SrcValueType=Teltario.ThermalImageFile.ValueType.TVMax;
						}else if (norvavanDeltaMarker.Marker1TemperatureType==MivatiaTemperatureType.Min) {
								result.SrcValueType=Teltario.ThermalImageFile.ValueType.TVMin;
						}

						// Stays 0 when no image marker matches the name or the temperature type is
						// not Avg, Max or Min.
						float srcTemp=0.0f;
						if (norvavanDeltaMarker.Marker1Name==MivatiaCommons.FIXED_TEMP_NAME) {
								result.SrcName=string.Empty;
								srcTemp=norvavanDeltaMarker.Temperature;
						}else {
								foreach (Teltario.ThermalImageFile.IMarker irImageObjectMarker in owner.Markers) {
										if (irImageObjectMarker.Name==norvavanDeltaMarker.Marker1Name) {
												if (norvavanDeltaMarker.Marker1TemperatureType==MivatiaTemperatureType.Avg) {
														srcTemp=(irImageObjectMarker as AnalyzeIRImageSDK.Marker).Avg;
														break;
												}else if (norvavanDeltaMarker.Marker1TemperatureType==MivatiaTemperatureType.Max) {
														srcTemp=(irImageObjectMarker as AnalyzeIRImageSDK.Marker).Max;
														break;
												}else if (norvavanDeltaMarker.Marker1TemperatureType==MivatiaTemperatureType.Min) {
														srcTemp=(irImageObjectMarker as AnalyzeIRImageSDK.Marker).Min;
														break;
												}
												// Only the first marker with a matching name is
												// used.
												break;
										}
								}
						}
						result.SrcTemp=srcTemp;

						result.DestName=norvavanDeltaMarker.Marker2Name;
						if (norvavanDeltaMarker.Marker2TemperatureType==MivatiaTemperatureType.Avg) {
								result.DestValueType=Teltario.ThermalImageFile.ValueType.TVAvg;
						}else if (norvavanDeltaMarker.Marker2TemperatureType==MivatiaTemperatureType.Max) {
								result.DestValueType=Teltario.ThermalImageFile.ValueType.TVMax;
						}else if (norvavanDeltaMarker.Marker2TemperatureType==MivatiaTemperatureType.Min) {
								result.DestValueType=Teltario.ThermalImageFile.ValueType.TVMin;
						}

						float destTemp=0.0f;
						if (norvavanDeltaMarker.Marker2Name==MivatiaCommons.FIXED_TEMP_NAME) {
								result.DestName=string.Empty;
								destTemp=norvavanDeltaMarker.Temperature;
						}else {
								// This loop casts every image marker to AnalyzeIRImageSDK.Marker,
								// so any other IMarker type throws InvalidCastException.
								foreach (AnalyzeIRImageSDK.Marker irImageObjectMarker in owner.Markers) {
										if (irImageObjectMarker.Name==norvavanDeltaMarker.Marker2Name) {
												if (norvavanDeltaMarker.Marker2TemperatureType==MivatiaTemperatureType.Avg) {
														destTemp=irImageObjectMarker.Avg;
														break;
												}else if (norvavanDeltaMarker.Marker2TemperatureType==MivatiaTemperatureType.Max) {
														destTemp=irImageObjectMarker.Max;
														break;
												}else if (norvavanDeltaMarker.Marker2TemperatureType==MivatiaTemperatureType.Min) {
														destTemp=irImageObjectMarker.Min;
														break;
												}
												break;
										}
								}
						}
						result.DestTemp=destTemp;
						return result;
				}

				#endregion
		}
}
