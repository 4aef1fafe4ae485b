// The engine's part for one scene: loads it, runs its frames, prints the scene camera's pose, then
// destroys the scene, which stops the SDK.
// Arguments: [target path, relative to streaming assets] [target pattern] [frames].
using System;
using Belledex;
using UnityEngine;

var targetPath = args.Length > 0 ? args[0] : "targets.wtc";
var targetPattern = args.Length > 1 ? args[1] : "*";
var frames = args.Length > 2 ? int.Parse(args[2]) : 3;

// Built as a scene file is loaded: objects inactive, serialized fields set, then activated.
var cameraObject = new GameObject("Main Camera");
cameraObject.SetActive(false);
var camera = cameraObject.AddComponent<Camera>();
cameraObject.AddComponent<BelledexCamera>().BelledexLicenseKey = Environment.GetEnvironmentVariable("BELLEDEX_LICENSE_KEY");

var trackerObject = new GameObject("Tracker");
trackerObject.SetActive(false);
var tracker = trackerObject.AddComponent<ClientTracker>();
tracker.TargetPath = targetPath;
tracker.OnTrackerFinishedLoading.AddListener(path => Console.WriteLine("Tracker finished loading " + path));
tracker.OnTrackerLoadingError.AddListener(error => Console.WriteLine("Tracker loading error: " + error));

var trackableObject = new GameObject("Trackable");
trackableObject.transform.parent = trackerObject.transform;
var trackable = trackableObject.AddComponent<TrackableBehaviour>();
trackable.TargetPattern = targetPattern;
trackable.OnEnterFieldOfVision.AddListener(target => Console.WriteLine("Trackable entered the field of vision: \"" + target + "\""));
trackable.OnExitFieldOfVision.AddListener(target => Console.WriteLine("Trackable left the field of vision: \"" + target + "\""));

cameraObject.SetActive(true);
trackerObject.SetActive(true);

for (var frame = 0; frame < frames; frame++)
{
    EngineLoop.RunFrame();
}

Console.WriteLine("Camera position " + camera.transform.position + ", rotation " + camera.transform.rotation + ", field of view " + camera.fieldOfView);
EngineLoop.ClearScene();
