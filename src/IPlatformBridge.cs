namespace Belledex
{
	/// <summary>
	/// Each method maps to one native call; platform implementations are chosen in
	/// BelledexBridge.Setup.
	/// </summary>
	internal interface IPlatformBridge
	{
		void InstantiateBelledexNativeSDK(string licenseKey, string trackerManagerName);
		void DestroyBelledexNativeSDK();
		/// <summary>
		/// Receives the truncated 32-bit native texture pointer from BelledexCamera.
		/// </summary>
		void StartBelledexNativeSDK(int offscreenRenderingTextureId);

		void UpdateBelledexNativeSDK();
		void StopBelledexNativeSDK();
		/// <summary>
		/// BelledexCamera calls this every frame without forceResize.
		/// </summary>
		void UpdateScreenRotation(bool forceResize = false);

		/// <summary>
		/// The id identifies the tracker in the later Destroy, Activate and Deactivate calls.
		/// </summary>
		void InstantiateClientTracker(string wtcPath, string targetsForExtendedTracking, bool is3DTracker, long id);
		void DestroyClientTracker(long id);
		void InstantiateCloudTracker(string token, string wtcId, string targetsForExtendedTracking, long id);
		void DestroyCloudTracker(long id);
		void ActivateTracker(long id);
		void DeactivateTracker(long id);

		void Recognize();
		/// <summary>
		/// The interval is passed unchanged to the native side; no range check is made here.
		/// </summary>
		void StartContinuousRecognition(double interval);
		void StopContinuousRecognition();
        void StartTrackingMapRecording();
        void StopTrackingMapRecording(string mapName);

        /// <summary>
        /// Device position uses 1 for back and 2 for front; the other getters and setters carry
        /// enum values as plain ints.
        /// </summary>
        int GetCaptureDevicePosition();
		void SetCaptureDevicePosition(int newDevicePosition);
		int GetCaptureFocusMode();
		void SetCaptureFocusMode(int newFocusMode);
		int GetCaptureAutoFocusRestriction();
		void SetCaptureAutoFocusRestriction(int newAutoFocusRestriction);
		float GetCaptureZoomLevel();
		void SetCaptureZoomLevel(float newZoomLevel);
		float GetCaptureMaxZoomLevel();
		int GetCaptureFlashMode();
		void SetCaptureFlashMode(int newFlashMode);


		/// <summary>
		/// Called every frame through BelledexBridge.InternalUpdate, together with the two matrix
		/// getters.
		/// </summary>
		string GetTrackingData();
		float[] GetProjectionMatrix();
		float[] GetTrackingMatrix();
    }
}
