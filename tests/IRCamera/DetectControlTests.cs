/*
 * Runs the camera detection list control on a shown form against simulated network, USB2 and zUSB
 * cameras on this machine. Each test builds a new form and control, starts detection for one or
 * more kinds, and reads the rows, one per camera and grouped by kind. It also reads the login info
 * that each row yields, and Dispose stops detection before the form goes away. Changes after a
 * reboot or a refresh arrive later, so those checks pump window messages through Pump.Until.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NORVAVAN.IRCamera;
using NORVAVAN.NetSDK;
using Xunit;

namespace Tests.IRCamera
{
    /// <summary>
    /// OWBIRCameraDetectControl on a host form, finding the simulated network, USB2 and zUSB
    /// cameras of the stand-ins (all at this machine).
    /// </summary>
    [Collection("IRCamera")]
    public class DetectControlTests : IDisposable
    {
        /// <summary>
        /// This value combines all three kinds of detection as flags.
        /// </summary>
        private const DetectType All = DetectType.IR_Ethernet2 | DetectType.IR_USB2 | DetectType.IR_Z_USB;
        private readonly Form form = new Form();
        private readonly OWBIRCameraDetectControl control = new OWBIRCameraDetectControl();

        public DetectControlTests()
        {
            form.Controls.Add(control);
            form.Show();
            // Reading Handle makes the control's window exist before any detection starts.
            Assert.NotEqual(IntPtr.Zero, control.Handle);
        }

        public void Dispose()
        {
            control.StopDetector();
            form.Dispose();
        }

        private ListViewItem Row(string group)
        {
            // Single fails the test when a group has no row or more than one, so each kind must
            // list exactly one camera.
            return control.Items.Cast<ListViewItem>().Single(i => i.Group.Header == group);
        }

        [Fact]
        public void StartDetectorListsEachCameraAndGivesItsLoginInfo()
        {
            int selections = 0;
            // Only events raised by the control itself are counted.
            control.SelectedIndexChanged += (s, e) => selections += s == control ? 1 : 0;

            control.StartDetector(All);

            ListViewItem net = Row("Ethernet+");
            Assert.Equal("SIM-NET2-384", net.SubItems[3].Text);
            Assert.Equal("iir-fw-4.0.2.6", net.SubItems[5].Text);
            Assert.Equal("00:00:00:00:00:00", net.SubItems[1].Text);
            string bootID;
            // The boot id read directly from the camera must equal the one in the row's info,
            // which ties the row to this exact run of the device.
            Assert.True(NORVAVANNet2RIRCamera.GetBootID("127.0.0.1", 80, "admin", "admin", out bootID));
            NORVAVANNet2IRCameraInfo netInfo = (NORVAVANNet2IRCameraInfo)control.GetIRCameraInfo(net);
            Assert.Equal(IRCameraType.OWBNET2, netInfo.CameraType);
            Assert.Equal("127.0.0.1", netInfo.Address);
            Assert.Equal(net.SubItems[2].Text, netInfo.HostAddress);
            Assert.Equal(bootID, netInfo.BootID);
            Assert.Equal("SIM-NET2-384", netInfo.Model);
            Assert.Equal("SIMN00001", netInfo.SeriesNo);
            Assert.Equal(1, netInfo.Status);

            ListViewItem usb2 = Row("USB+");
            Assert.Equal("S4-SIM-USB2", usb2.SubItems[3].Text);
            // GetIRCameraInfo accepts either the row itself or its index.
            OWBIRCameraInfo usb2Info = control.GetIRCameraInfo(usb2.Index);
            Assert.Equal(IRCameraType.OWBUSB2, usb2Info.CameraType);
            Assert.Equal("127.0.0.1", usb2Info.Address);

            ListViewItem zusb = Row("zUSB");
            Assert.Equal("SIM-ZUSB-256", zusb.SubItems[3].Text);
            Assert.Equal(IRCameraType.OWBZUSB, control.GetIRCameraInfo(zusb).CameraType);

            usb2.Selected = true;
            // The selection event comes through the message loop, so messages are pumped for up to
            // a second, and exactly one event is expected.
            Pump.Until(() => selections > 0, 1000);
            Assert.Equal(1, selections);
            Assert.Same(usb2, control.SelectedItems[0]);

            // The login info of the row connects the camera.
            using (NORVAVANNet2RIRCamera camera = new NORVAVANNet2RIRCamera(1))
            {
                Assert.True(camera.LoginCamera(netInfo.Address, 80, "admin", "admin"));
                Assert.Equal(netInfo.SeriesNo, camera.CameraSeriesNo);
            }

            // Stopping keeps the rows.
            control.StopDetector();
            Assert.Equal(3, control.Items.Count);
        }

        [Theory]
        [InlineData(DetectType.IR_Ethernet2, "Ethernet+")]
        [InlineData(DetectType.IR_USB2, "USB+")]
        [InlineData(DetectType.IR_Z_USB, "zUSB")]
        public void EachDetectTypeScansOnlyItsKind(DetectType type, string group)
        {
            control.StartDetector(type);

            // Only one group header may appear, the one for the kind that was started.
            Assert.Equal(new[] { group }, control.Items.Cast<ListViewItem>().Select(i => i.Group.Header).ToArray());
        }

        [Fact]
        public void RowFollowsTheCameraOfflineAndOnlineAndRefreshRebuildsIt()
        {
            control.StartDetector(DetectType.IR_Ethernet2);
            string before = ((NORVAVANNet2IRCameraInfo)control.GetIRCameraInfo(Row("Ethernet+"))).BootID;

            // A reboot: the old node goes offline, the new one (new boot id) comes online.
            Device.Factory("Net");
            string after;
            Assert.True(NORVAVANNet2RIRCamera.GetBootID("127.0.0.1", 80, "admin", "admin", out after));
            Assert.NotEqual(before, after);
            Assert.True(Pump.Until(() => control.Items.Count == 1 && ((NORVAVANNet2IRCameraInfo)control.GetIRCameraInfo(0)).BootID == after, 8000));

            // Refresh drops the rows; the detectors report the camera again.
            control.RefreshIRCameraList();
            // Refresh empties the list at once, and the running detectors then add the camera
            // again.
            Assert.Empty(control.Items);
            Assert.True(Pump.Until(() => control.Items.Count == 1, 8000));
            Assert.Equal(after, ((NORVAVANNet2IRCameraInfo)control.GetIRCameraInfo(Row("Ethernet+"))).BootID);
        }

        [Theory]
        [InlineData("iir-fw-4.0.2.6", 1, 0)]
        [InlineData("iir-fw-4.0.2.5", 1, -1)]
        [InlineData("iir-fw-5.0.0.0", 0, -1)]
        public void DetectVersionStatusComparesTheZeroPaddedNodeVersion(string version, int status, int expected)
        {
            DetectSDK.detectsdk_st_node_info node = new DetectSDK.detectsdk_st_node_info();
            // The version text sits at the start of a 32-byte buffer followed by zero bytes, so
            // the comparison has to cope with the trailing zeros.
            node.node_version = new byte[32];
            Encoding.UTF8.GetBytes(version).CopyTo(node.node_version, 0);
            node.node_status = status;

            Assert.Equal(expected, Math.Sign(control.DetectVersionStatus(node, new[] { 4, 0, 2, 6 })));
        }
    }
}
