using System;
using System.Drawing;

namespace Teltario.ThermalImageFile
{
    /// <summary>
    /// A radiometric image file: its images, measurement set-up, markers, deltas and metadata.
    /// Setters return false where the file cannot take the value. Temperatures are kelvin.
    /// </summary>
    public interface IThermalImageFile : IImageFile, IThermalImage
    {
        event EventHandler ReferenceChanged;
        event MarkerEventHandler MarkerAdded;
        event MarkerEventHandler MarkerChanged;
        /// <summary>
        /// MarkerEventArgs.OldName holds the former name.
        /// </summary>
        event MarkerEventHandler MarkerRenamed;
        event MarkerEventHandler MarkerRemoved;
        event DeltaEventHandler DeltaAdded;
        event DeltaEventHandler DeltaChanged;
        event DeltaEventHandler DeltaRemoved;
        event EventHandler ImageChanged;
        event EventHandler PaletteChanged;
        event EventHandler GainChanged;
        event EventHandler RotationTypeChanged;
        event EventHandler MirrorTypeChanged;
        event EventHandler ViewInfoChanged;
        event EventHandler MappingInfoChanged;
        event EventHandler AlarmChanged;

        ThermalParams GetThermalParams();
        bool SetThermalParams(ThermalParams value);

        CameraInfo GetCameraInfo();
        bool SetCameraInfo(CameraInfo value);

        Bitmap GetCoverImage();
        bool SetCoverImage(Bitmap value);

        Bitmap GetVisualImage();
        bool SetVisualImage(Bitmap value);

        /// <summary>
        /// Colour bar of the current palette.
        /// </summary>
        Bitmap GetPaletteImage();

        /// <summary>
        /// The thermal image as shown: palette, gain and view applied.
        /// </summary>
        Bitmap GetThermalImage();

        LensInfo GetLensInfo();
        bool SetLensInfo(LensInfo value);

        TempRange GetTempRange();
        bool SetTempRange(TempRange value);

        /// <summary>
        /// Size of the temperature frame, in pixels.
        /// </summary>
        Size GetThermalSize();
        bool SetThermalSize(Size value);

        GeoLocation GetGeoLocation();
        bool SetGeoLocation(GeoLocation value);

        bool SetShotTime(DateTime value);

        DateTime GetModifiedTime();

        AudioAnnotation GetAudioAnnotation();
        bool SetAudioAnnotation(AudioAnnotation value);

        string GetNoteAnnotation();
        bool SetNoteAnnotation(string value);

        string[] GetTagAnnotation();
        bool SetTagAnnotation(string[] value);

        bool GetFavorite();
        bool SetFavorite(bool value);

        string[] GetGroupFiles();
        bool SetGroupFiles(string[] value);

        TimerFileInfo GetTimerFileInfo();
        bool SetTimerFileInfo(TimerFileInfo value);

        Reference GetReference();
        bool SetReference(Reference value);

        Gain GetGain();
        bool SetGain(Gain value);

        Alarm GetAlarm();
        bool SetAlarm(Alarm value);

        Palette GetPalette();
        bool SetPalette(Palette value);

        ViewInfo GetViewInfo();
        bool SetViewInfo(ViewInfo value);

        MappingInfo GetMappingInfo();
        bool SetMappingInfo(MappingInfo value);

        ZoomInfo GetZoomInfo();
        bool SetZoomInfo(ZoomInfo value);

        /// <summary>
        /// Saves in the fused JPG form.
        /// </summary>
        bool SaveFJPG();
        bool SaveAsFJPG(string fileName);

        string[] GetUserDataKeys();
        string GetUserData(string key);
        bool SetUserData(string key, string value);

        /// <summary>
        /// Temperature at a pixel, with the file's parameters or with the given ones.
        /// </summary>
        float GetValueAt(Point point);
        float GetValueAt(Point point, LocalThermalParams thermalParams);

        /// <summary>
        /// Temperatures of the pixels in a rectangle.
        /// </summary>
        float[] GetValues(Rectangle rectangle);
        float[] GetValues(Rectangle rectangle, LocalThermalParams thermalParams);

        /// <summary>
        /// Turns or mirrors the image with its markers.
        /// </summary>
        void Rotate(RotateType rotation);
        void Mirror(MirrorType mirror);
    }
}
