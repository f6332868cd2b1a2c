// Stand-in for the network camera SDK's HTTP ("DSSP") client NORVAVAN.NetSDK.NORVAVANNetSDK, which
// NORVAVANNet2RIRCamera calls (and OWBZUsbSDK extends). The real SDK sends each call to the camera's
// web API; here each call is answered by the one simulated network camera (SimulatedCamera.Net),
// which is found at the loopback address and at this machine's own addresses. Calls return the HTTP
// status (200, 400, 404); a server that is not this machine gives no reply (-1).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace NORVAVAN.NetSDK
{
    public class NORVAVANNetSDK
    {
        #region Constants.
        public const Int32 WELTEZA_DSSP_HTTP_OK = 200;
        public const Int32 WELTEZA_DSSP_HTTP_BAD_REQUEST = 400;
        public const Int32 WELTEZA_DSSP_HTTP_NOT_FOUND = 404;
        /// <summary>
        /// Returned when no camera answers at the server address (no HTTP status).
        /// </summary>
        public const Int32 WELTEZA_DSSP_NO_REPLY = -1;
        public static readonly Int32[] VERSION_3_1_0_0 = new Int32[] { 3, 1, 0, 0 };
        public static readonly Int32[] VERSION_4_0_0_0 = new Int32[] { 4, 0, 0, 0 };
        #endregion

        #region Data classes.
        public class DeviceFW
        {
            public String Name;
            public Int32[] Version;
        }
        public class AdminInfo
        {
            public String Create_Date;
            public String Device_ID;
            public String Device_Model;
            public String Device_SN0;
            public String Device_SN1;
            public String Device_Tag0;
            public String Device_Tag1;
            public String Device_Tag2;
            public String Device_Version;
            public DeviceFW Device_FW;
            public String FPGA;
            public String FPGA_Version;
            public String Hardware;
            public String Hardware_Version;
            public String Modify_Date;
            public String Seal_Date;
            public String Sensor;
            public String Sensor_SN;
            public Int32 Update_Counter;
        }
        public class AdminClip
        {
            public Int32 W;
            public Int32 H;
        }
        public class AdminHSI_V31
        {
            public String Device_SN0;
            public String Device_SN1;
            public String Device_Model;
            public String Device_Version;
            public String Hardware;
            public String Hardware_Version;
            public String Sensor;
            public String Sensor_SN;
            public String Device_Tag0;
            public String Device_Tag1;
            public String Device_Tag2;
            public String Recipe;
            public String Recipe_File;
            public Int32 Max_FPS;
            public String Modify_Date;
        }
        public class AdminHSI__Motor
        {
            public String Device_SN0;
            public String Device_SN1;
            public String Device_Model;
            public String Device_Version;
            public String Hardware;
            public String Hardware_Version;
            public String Sensor;
            public String Sensor_SN;
            public String Device_Tag0;
            public String Device_Tag1;
            public String Device_Tag2;
            public String Recipe;
            public AdminClip Sensor_Clip;
            public Int32 Max_FPS;
            public Int32 Max_Pri_Num;
            public Int32 Max_Sub_Num;
            public Int32 Max_Raw_Num;
            public Int32 Max_Policy_Num;
            public Int32 Max_Point_Num;
            public Int32 Max_Region_Num;
            public String Modify_Date;
        }
        public class AdminHSI : AdminHSI__Motor
        {
            public Int32 Motor;
        }
        public class AdminHSI_Max_Raw_Num
        {
            public Int32 Max_Raw_Num;
        }
        public class MS_Link_Port
        {
            public String Link;
            public Int32 Port;
        }
        public class AdminJConfig_GET
        {
            public MS_Link_Port[] MS;
        }
        public class AdminJConfig_PUT
        {
            public MS_Link_Port MS;
        }
        public class AdminJConfig_PUT_V31
        {
            public MS_Link_Port[] MS;
        }
        public class AdminIFacesEth0__IPV6__MAC
        {
            public Boolean DHCP;
            public String IP;
            public String Netmask;
            public String[] Gateway;
            public String[] DNS;
        }
        public class AdminIFacesEth0 : AdminIFacesEth0__IPV6__MAC
        {
            public String MAC;
            public String IPv6;
        }
        public class AdminRecipe
        {
            public String Name;
            public Int32[] Version;
        }
        public class AdminSeal
        {
            public String Seal_Date;
        }
        public class AdminDevice_ID
        {
            public String Device_ID;
            public String Create_Date;
            public String Recipe;
        }
        public class FileCache
        {
            public String Path;
        }
        public class ISPBadPoints
        {
            public Int32 X;
            public Int32 Y;
        }
        public class PeriPTZFocusOLDC
        {
            public Int32 CHN;
            public Int32 Culling;
            public Int32 Fine;
            public Int32 Full;
        }
        public class SensorDimension
        {
            public Int32 W;
            public Int32 H;
        }
        public class SensorLens
        {
            public String Model;
        }
        public class SensorT_Range
        {
            /// <summary>°C</summary>
            public Single Low;
            /// <summary>°C</summary>
            public Single High;
        }
        public class SensorLUT
        {
            /// <summary>1-based lens.</summary>
            public Int32 Lens;
            /// <summary>1-based range.</summary>
            public Int32 T_Range;
        }
        public class SensorLUTItem
        {
            /// <summary>Raw count.</summary>
            public UInt16 R;
            /// <summary>°C</summary>
            public Single T;
        }
        public class SensorJConfig
        {
            public Int32 Selected_Lens;
            public Int32 Selected_T_Range;
        }
        public class SensorJConfig_Selected_Lens
        {
            public Int32 Selected_Lens;
        }
        public class SensorJConfig_Selected_T_Range
        {
            public Int32 Selected_T_Range;
        }
        public class SensorMirror
        {
            public Boolean H;
            public Boolean V;
        }
        public class SensorCommand__Timeout
        {
            public String CMD0;
            public String CMD1;
            /// <summary>Hex bytes, or null.</summary>
            public String Data;
        }
        public class SensorCommand : SensorCommand__Timeout
        {
            /// <summary>Seconds.</summary>
            public Int32 Timeout;
        }
        public class SensorData
        {
            /// <summary>Hex bytes; byte 0 is 0 on success.</summary>
            public String Status;
            /// <summary>Hex bytes.</summary>
            public String Data;
        }
        public class StreamVideoRaw
        {
            public Single FPS;
            public Int32 Max_Packet_Size;
            public Int32 Max_Connection_Num;
        }
        public class StreamVideoRaw_FPS
        {
            public Single FPS;
        }
        public class StreamVideoPri
        {
            public Int32 Max_Connection_Num;
        }
        public class StreamVideoSub
        {
            public Int32 Max_Connection_Num;
        }
        public class WDStatus
        {
            public Int32 Boot_Count;
            public Int64 Uptime;
            public override String ToString()
            {
                return "Boot_Count: " + Boot_Count + ", Uptime: " + Uptime + " s";
            }
        }
        #endregion

        #region Addressing.
        /// <summary>
        /// The simulated camera answers for a server ("host" or "host:port") that is this machine.
        /// </summary>
        private static SimulatedCamera At(String server)
        {
            if (String.IsNullOrEmpty(server))
                return null;
            String host = server;
            Int32 colon = server.LastIndexOf(':');
            if (colon > 0 && server.IndexOf(':') == colon)
                host = server.Substring(0, colon);
            return IsThisMachine(host) ? SimulatedCamera.Net : null;
        }
        internal static Boolean IsThisMachine(String host)
        {
            if (String.IsNullOrEmpty(host))
                return false;
            try
            {
                IPAddress[] addresses;
                IPAddress address;
                if (IPAddress.TryParse(host, out address))
                    addresses = new IPAddress[] { address };
                else
                    addresses = Dns.GetHostAddresses(host);

                IPAddress[] own = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (IPAddress a in addresses)
                {
                    if (IPAddress.IsLoopback(a) || Array.IndexOf(own, a) >= 0)
                        return true;
                }
            }
            catch (SocketException)
            {
            }
            catch (ArgumentException)
            {
            }
            return false;
        }
        private static Int32 Send(String server, Func<SimulatedCamera, Int32> call)
        {
            SimulatedCamera camera = At(server);
            return camera == null ? WELTEZA_DSSP_NO_REPLY : call(camera);
        }
        /// <summary>
        /// A GET that the camera always answers (200) with the value get reads from it.
        /// </summary>
        private static Int32 Get<T>(String server, Func<SimulatedCamera, T> get, out T pValue)
        {
            SimulatedCamera camera = At(server);
            pValue = camera == null ? default(T) : get(camera);
            return camera == null ? WELTEZA_DSSP_NO_REPLY : WELTEZA_DSSP_HTTP_OK;
        }
        #endregion

        #region GET.
        public static Int32 GetAdminBootID(String server, String userName, String password, out String pValue)
        {
            return Get(server, c => Convert.ToBase64String(c.BootID), out pValue);
        }
        public static Int32 GetAdminInfo(String server, String userName, String password, out AdminInfo pValue)
        {
            return Get(server, c => c.GetAdminInfo(), out pValue);
        }
        public static Int32 GetAdminClip(String server, String userName, String password, out AdminClip pValue)
        {
            return Get(server, c => c.GetAdminClip(), out pValue);
        }
        public static Int32 GetAdminClip_V31(String server, String userName, String password, out AdminClip pValue)
        {
            return GetAdminClip(server, userName, password, out pValue);
        }
        public static Int32 GetAdminIFacesEth0(String server, String userName, String password, out AdminIFacesEth0 pValue)
        {
            return Get(server, c => c.GetAdminIFacesEth0(), out pValue);
        }
        public static Int32 GetAdminJConfig(String server, String userName, String password, out AdminJConfig_GET pValue)
        {
            return Get(server, c => c.GetAdminJConfig(), out pValue);
        }
        public static Int32 GetAdminMaxFPS(String server, String userName, String password, out Int32 pValue)
        {
            return Get(server, c => c.Max(SimulatedCamera.Limit.FPS), out pValue);
        }
        public static Int32 GetAdminMaxPointNum(String server, String userName, String password, out Int32 pValue)
        {
            return Get(server, c => c.Max(SimulatedCamera.Limit.Point), out pValue);
        }
        public static Int32 GetAdminMaxPolicyNum(String server, String userName, String password, out Int32 pValue)
        {
            return Get(server, c => c.Max(SimulatedCamera.Limit.Policy), out pValue);
        }
        public static Int32 GetAdminMaxPriNum(String server, String userName, String password, out Int32 pValue)
        {
            return Get(server, c => c.Max(SimulatedCamera.Limit.Pri), out pValue);
        }
        public static Int32 GetAdminMaxRawNum(String server, String userName, String password, out Int32 pValue)
        {
            return Get(server, c => c.Max(SimulatedCamera.Limit.Raw), out pValue);
        }
        public static Int32 GetAdminMaxRegionNum(String server, String userName, String password, out Int32 pValue)
        {
            return Get(server, c => c.Max(SimulatedCamera.Limit.Region), out pValue);
        }
        public static Int32 GetAdminMaxSubNum(String server, String userName, String password, out Int32 pValue)
        {
            return Get(server, c => c.Max(SimulatedCamera.Limit.Sub), out pValue);
        }
        public static Int32 GetAdminMotor(String server, String userName, String password, out Int32 pValue)
        {
            return Get(server, c => c.Max(SimulatedCamera.Limit.Motor), out pValue);
        }
        public static Int32 GetAdminRecipe(String server, String userName, String password, out AdminRecipe pValue)
        {
            return Get(server, c => c.GetAdminRecipe(), out pValue);
        }
        public static Int32 GetAdminRecipe(String server, String userName, String password, out String pValue)
        {
            return Get(server, c => c.GetAdminRecipe().Name, out pValue);
        }
        public static Int32 GetAdminSealed(String server, String userName, String password, out Boolean pValue)
        {
            return Get(server, c => c.GetAdminSealed(), out pValue);
        }
        public static Int32 GetISPBadPoints(String server, String userName, String password, out ISPBadPoints[] pValue)
        {
            return Get(server, c => c.GetISPBadPoints(), out pValue);
        }
        public static Int32 GetISPInstrumentMaxPointNum(String server, String userName, String password, out Int32 pValue)
        {
            return GetAdminMaxPointNum(server, userName, password, out pValue);
        }
        public static Int32 GetISPInstrumentMaxRegionNum(String server, String userName, String password, out Int32 pValue)
        {
            return GetAdminMaxRegionNum(server, userName, password, out pValue);
        }
        public static Int32 GetNUTMaxPolicyNum(String server, String userName, String password, out Int32 pValue)
        {
            return GetAdminMaxPolicyNum(server, userName, password, out pValue);
        }
        public static Int32 GetPeriPTZFocusOLDC(String server, String userName, String password, out PeriPTZFocusOLDC pValue)
        {
            return Get(server, c => c.GetPeriPTZFocusOLDC(), out pValue);
        }
        public static Int32 GetSensorCaliMode(String server, String userName, String password, out String pValue)
        {
            return Get(server, c => c.GetSensorCaliMode(), out pValue);
        }
        public static Int32 GetSensorCurrentLUTIndex(String server, String userName, String password, out Int32 pValue)
        {
            pValue = 0;
            SimulatedCamera camera = At(server);
            return camera == null ? WELTEZA_DSSP_NO_REPLY : camera.GetSensorCurrentLUTIndex(out pValue);
        }
        public static Int32 GetSensorDimension(String server, String userName, String password, out SensorDimension pValue)
        {
            return Get(server, c => c.GetSensorDimension(), out pValue);
        }
        public static Int32 GetSensorJConfig(String server, String userName, String password, out SensorJConfig pValue)
        {
            return Get(server, c => c.GetSensorJConfig(), out pValue);
        }
        public static Int32 GetSensorLUTTable(String server, String userName, String password, Int32 index, out SensorLUTItem[] pValue)
        {
            pValue = null;
            SimulatedCamera camera = At(server);
            return camera == null ? WELTEZA_DSSP_NO_REPLY : camera.GetSensorLUTTable(index, out pValue);
        }
        public static Int32 GetSensorLUTs(String server, String userName, String password, out SensorLUT[] pValue)
        {
            return Get(server, c => c.GetSensorLUTs(), out pValue);
        }
        public static Int32 GetSensorLens(String server, String userName, String password, out SensorLens[] pValue)
        {
            return Get(server, c => c.GetSensorLens(), out pValue);
        }
        public static Int32 GetSensorMirror(String server, String userName, String password, out SensorMirror pValue)
        {
            return Get(server, c => c.GetSensorMirror(), out pValue);
        }
        public static Int32 GetSensorT_Range(String server, String userName, String password, out SensorT_Range[] pValue)
        {
            return Get(server, c => c.GetSensorT_Range(), out pValue);
        }
        public static Int32 GetStreamVideoPri(String server, String userName, String password, out StreamVideoPri pValue)
        {
            return Get(server, c => new StreamVideoPri { Max_Connection_Num = c.Max(SimulatedCamera.Limit.Pri) }, out pValue);
        }
        public static Int32 GetStreamVideoRaw(String server, String userName, String password, out StreamVideoRaw pValue)
        {
            return Get(server, c => c.GetStreamVideoRaw(), out pValue);
        }
        public static Int32 GetStreamVideoSub(String server, String userName, String password, out StreamVideoSub pValue)
        {
            return Get(server, c => new StreamVideoSub { Max_Connection_Num = c.Max(SimulatedCamera.Limit.Sub) }, out pValue);
        }
        public static Int32 GetWDStatus(String server, String userName, String password, out WDStatus pValue)
        {
            return Get(server, c => c.GetWDStatus(), out pValue);
        }
        public static Int32 GetWDWMRStr(String server, String userName, String password, out String pValue)
        {
            return Get(server, c => c.GetWDWMRStr(), out pValue);
        }
        #endregion

        #region POST.
        public static Int32 PostAdminReset(String server, String userName, String password)
        {
            return Send(server, c => c.Reboot(SimulatedCamera.ResetKind.None));
        }
        public static Int32 PostAdminResetRestore(String server, String userName, String password)
        {
            return Send(server, c => c.Reboot(SimulatedCamera.ResetKind.Settings));
        }
        public static Int32 PostAdminResetFactory(String server, String userName, String password)
        {
            return Send(server, c => c.Reboot(SimulatedCamera.ResetKind.Factory));
        }
        public static Int32 PostAdminWipeOut(String server, String userName, String password)
        {
            return Send(server, c => c.WipeOut());
        }
        public static Int32 PostAdminRootify(String server, String userName, String password)
        {
            return Send(server, c => c.Rootify());
        }
        public static Int32 PostAdminSeal(String server, String userName, String password, AdminSeal pPara)
        {
            return Send(server, c => c.PostAdminSeal(pPara));
        }
        public static Int32 PostAdminUnseal(String server, String userName, String password)
        {
            return Send(server, c => c.PostAdminUnseal());
        }
        public static Int32 PostAdminUpdate(String server, String userName, String password, Stream pPara)
        {
            return Send(server, c => c.PostAdminUpdate(pPara));
        }
        public static Int32 PostFile(String server, String userName, String password, Stream pPara, out FileCache pValue)
        {
            return Get(server, c => c.PostFile(pPara), out pValue);
        }
        public static Int32 PostISPPTZAF(String server, String userName, String password)
        {
            return Send(server, c => c.Focus("auto"));
        }
        public static Int32 PostPeriPTZAF(String server, String userName, String password)
        {
            return Send(server, c => c.Focus("auto"));
        }
        public static Int32 PostPeriPTZFocus(String server, String userName, String password, String pPara)
        {
            return Send(server, c => c.Focus(pPara));
        }
        public static Int32 PostPeriPTZFocus2(String server, String userName, String password, String pPara)
        {
            return Send(server, c => c.Focus(pPara));
        }
        public static Int32 PostSensorCali(String server, String userName, String password)
        {
            return Send(server, c => c.PostSensorCali());
        }
        /// <summary>
        /// Takes a SensorCommand__Timeout or a SensorCommand (which adds Timeout).
        /// </summary>
        public static Int32 PostSensorCommand(String server, String userName, String password, SensorCommand__Timeout pPara, out SensorData pValue)
        {
            pValue = null;
            SimulatedCamera camera = At(server);
            return camera == null ? WELTEZA_DSSP_NO_REPLY : camera.PostSensorCommand(pPara, out pValue);
        }
        #endregion

        #region PUT.
        public static Int32 PutAdminDevice_ID(String server, String userName, String password, AdminDevice_ID pPara)
        {
            return Send(server, c => c.PutAdminDevice_ID(pPara));
        }
        public static Int32 PutAdminHSI(String server, String userName, String password, AdminHSI_V31 pPara)
        {
            return Send(server, c => c.PutAdminHSI(pPara));
        }
        public static Int32 PutAdminHSI(String server, String userName, String password, AdminHSI__Motor pPara)
        {
            return Send(server, c => c.PutAdminHSI(pPara));
        }
        public static Int32 PutAdminHSI(String server, String userName, String password, AdminHSI_Max_Raw_Num pPara)
        {
            return Send(server, c => c.PutAdminHSI(pPara));
        }
        public static Int32 PutAdminIFacesEth0(String server, String userName, String password, AdminIFacesEth0__IPV6__MAC pPara)
        {
            return Send(server, c => c.PutAdminIFacesEth0(pPara));
        }
        public static Int32 PutAdminJConfig(String server, String userName, String password, AdminJConfig_PUT pPara)
        {
            return Send(server, c => c.PutAdminJConfig(new MS_Link_Port[] { pPara.MS }));
        }
        public static Int32 PutAdminJConfig(String server, String userName, String password, AdminJConfig_PUT_V31 pPara)
        {
            return Send(server, c => c.PutAdminJConfig(pPara.MS));
        }
        public static Int32 PutISPBadpoints(String server, String userName, String password, ISPBadPoints[] pPara)
        {
            return Send(server, c => c.PutISPBadPoints(pPara));
        }
        public static Int32 PutPeriPTZFocusOLDC(String server, String userName, String password, PeriPTZFocusOLDC pPara)
        {
            return Send(server, c => c.PutPeriPTZFocusOLDC(pPara));
        }
        public static Int32 PutSensorCaliMode(String server, String userName, String password, String pPara)
        {
            return Send(server, c => c.PutSensorCaliMode(pPara));
        }
        public static Int32 PutSensorJConfig(String server, String userName, String password, SensorJConfig pPara)
        {
            return Send(server, c => c.PutSensorJConfig(pPara.Selected_Lens, pPara.Selected_T_Range));
        }
        public static Int32 PutSensorJConfig(String server, String userName, String password, SensorJConfig_Selected_Lens pPara)
        {
            return Send(server, c => c.PutSensorJConfig(pPara.Selected_Lens, null));
        }
        public static Int32 PutSensorJConfig(String server, String userName, String password, SensorJConfig_Selected_T_Range pPara)
        {
            return Send(server, c => c.PutSensorJConfig(null, pPara.Selected_T_Range));
        }
        public static Int32 PutSensorLUTTable(String server, String userName, String password, Int32 index, SensorLUTItem[] pPara)
        {
            return Send(server, c => c.PutSensorLUTTable(index, pPara));
        }
        public static Int32 PutSensorLUTs(String server, String userName, String password, SensorLUT[] pPara)
        {
            return Send(server, c => c.PutSensorLUTs(pPara));
        }
        public static Int32 PutSensorLens(String server, String userName, String password, SensorLens[] pPara)
        {
            return Send(server, c => c.PutSensorLens(pPara));
        }
        public static Int32 PutSensorMirror(String server, String userName, String password, SensorMirror pPara)
        {
            return Send(server, c => c.PutSensorMirror(pPara));
        }
        public static Int32 PutSensorT_Range(String server, String userName, String password, SensorT_Range[] pPara)
        {
            return Send(server, c => c.PutSensorT_Range(pPara));
        }
        public static Int32 PutStreamVideoRaw(String server, String userName, String password, StreamVideoRaw_FPS pPara)
        {
            return Send(server, c => c.PutStreamVideoRaw(pPara));
        }
        #endregion
    }
}
