namespace Mivatia.AnalyzIRFileSDK {
		//*************************************
		//OpenWB等温线类
		//*************************************
		public struct NORVAVANIsothermItem {
				#region 字段定义区

				private bool _Enabled;         //是否启用
				private float _Max;            //上限
				private float _Min;            //下限

				const float MinSpan=0.1f;       //最小区间

				/// <summary>
				/// Disabled by default, spanning 273.15 K to 293.15 K, that is 0 °C to 20 °C.
				/// </summary>
				public static NORVAVANIsothermItem Empty=new NORVAVANIsothermItem(false,273.15f+20.0f,273.15f-0.0f);

				#endregion

				#region 构造函数区

				/// <summary>
				/// Max is clamped to 0.1..5000 and Min to 0..4999.9. After clamping, a pair closer
				/// than MinSpan throws instead of being adjusted. Example: max 10, min 9.95 throws.
				/// </summary>
				public NORVAVANIsothermItem(bool enabled,float max,float min) {
						_Enabled=enabled;

						if (max<MinSpan) {
								max=MinSpan;
						}
						if (max>5000.0f) {
								max=5000.0f;
						}
						_Max=max;

						if (min<0.0f) {
								min=0.0f;
						}
						if (min>5000.0f-MinSpan) {
								min=5000.0f-MinSpan;
						}
						_Min=min;

						if (_Max<_Min+MinSpan) {
								throw new System.InvalidProgramException();
						}
				}

				#endregion

				#region 属性区

				public bool Enabled {
						get {
								return _Enabled;
						}
						set {
								_Enabled=value;
						}
				}
				/// <summary>
				/// Setting Max keeps at least MinSpan below it by lowering Min. Example: Min 50,
				/// then Max set to 40, makes Min 39.9.
				/// </summary>
				public float Max {
						get {
								return _Max;
						}
						set {
								if (value<MinSpan) {
										value=MinSpan;
								}
								if (value>5000.0f) {
										value=5000.0f;
								}

								_Max=value;
								if (_Min>_Max-MinSpan) {
										_Min=_Max-MinSpan;
								}
						}
				}
				/// <summary>
				/// Setting Min raises Max when needed, so the gap never falls below MinSpan.
				/// </summary>
				public float Min {
						get {
								return _Min;
						}
						set {
								if (value<0.0f) {
										value=0.0f;
								}
								if (value>5000.0f-MinSpan) {
										value=5000.0f-MinSpan;
								}

								_Min=value;
								if (_Max<_Min+MinSpan) {
										_Max=_Min+MinSpan;
								}
						}
				}

				#endregion

				#region 方法区

				/// <summary>
				/// Items that compare equal have equal fields, so they give equal hashes, which
				/// keeps this consistent with Equals.
				/// </summary>
				public override int GetHashCode() {
						return Enabled.GetHashCode()+Max.GetHashCode()+Min.GetHashCode();
				}
				public override bool Equals(object obj) {
						if (!(obj is NORVAVANIsothermItem)) {
								return false;
						}
						NORVAVANIsothermItem temp=(NORVAVANIsothermItem)obj;
						if (Enabled==temp.Enabled&&
								System.Math.Equals(Max,temp.Max)&&
								System.Math.Equals(Min,temp.Min)) {
								return true;
						}else {
								return false;
						}
				}

				//运算符重载方法
				public static bool operator==(NORVAVANIsothermItem t1,NORVAVANIsothermItem t2) {
						return t1.Equals(t2);
				}
				//运算符重载方法
				public static bool operator!=(NORVAVANIsothermItem t1,NORVAVANIsothermItem t2) {
						return !t1.Equals(t2);
				}

				#endregion
		}
}
