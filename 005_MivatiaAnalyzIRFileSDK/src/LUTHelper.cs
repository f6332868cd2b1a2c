using Teltario.ThermalImageFile;


namespace Mivatia.AnalyzIRFileSDK {
		internal static class LUTHelper {
				#region 方法

				//---------------------------------------
				//主要用于获取场景 LUT 映射表,场景 LUT 主要用于图像合成时
				//---------------------------------------
				public static float[] GetLUT(IRFileSDK file) {
						LocalThermalParams thermalParams=new LocalThermalParams();
						thermalParams.LocalParams=false;
						thermalParams.Emissivity=file.Emissivity;
						thermalParams.Distance=file.Distance;
						thermalParams.ReflTemp=file.ReflectedTemperature;

						return GetLUT(file,IRFileSDK.LUT_SIZE,thermalParams);
				}
				public static float[] GetLUT(IRFileSDK file,int lutSize) {
						LocalThermalParams thermalParams=new LocalThermalParams();
						thermalParams.LocalParams=false;
						thermalParams.Emissivity=file.Emissivity;
						thermalParams.Distance=file.Distance;
						thermalParams.ReflTemp=file.ReflectedTemperature;

						return GetLUT(file,lutSize,thermalParams);
				}
				public static float[] GetLUT(IRFileSDK file,LocalThermalParams thermalParams) {
						return GetLUT(file,IRFileSDK.LUT_SIZE,thermalParams);
				}
				/// <summary>
				/// Fills the factory LUT in place and returns the same array. The radiation type
				/// picks the formula: type 1 uses the SH variant, and every other type uses SB.
				/// </summary>
				public static float[] GetLUT(IRFileSDK file,int lutSize,LocalThermalParams thermalParams) {
					//---------------------------------------
					//工厂 LUT 映射 属性
					//---------------------------------------
						float[] factoryLut = file.GetFactoryLUT();

					//---------------------------------------
					//局部热参数
					//---------------------------------------
						float emissivity   = thermalParams.Emissivity;
						float reflTemp     = thermalParams.ReflTemp;
						float atmTemp      = file.AtmosphericTemperature;
						float distance     = thermalParams.Distance;
						float humidity     = file.RelativeHumidity;
						float tranmission  = file.ExternalOpticsTransmission;
						float extOptTemp   = file.ExternalOpticsTemperature;

					//---------------------------------------
					//计算 LUT
					//---------------------------------------
						if (file.GetRadiationType()==RadiationMethod.RADIATION_TYPE_SH) { 
								Radiation.CalculateFromFactoryLUT_SH(
												emissivity,
												reflTemp,
												atmTemp,distance,humidity, 
												tranmission,extOptTemp, factoryLut, 0, 
												lutSize-1);
						}else {
								Radiation.CalculateFromFactoryLUT_SB(
												emissivity,
												reflTemp,
												atmTemp,distance,humidity,
												tranmission,extOptTemp, factoryLut, 0,
												lutSize-1);
						}

						return factoryLut;
				}

				#endregion
	}
}
