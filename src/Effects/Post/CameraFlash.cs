using UnityEngine;
using UnityEngine.PostProcessing;

using Assets.Scripts.Application;
using Assets.Scripts.HorseLibs;

namespace Assets.Scripts.Effects.Post
{
public class CameraFlash : HorseBehaviour
{
    //Post processing effect to flash the camera
    
    //How fast flashes fade
    [SerializeField] private float speed;
    //Storage of the profile for editing
    PostProcessingProfile profile;
    //Store the default value at runtime
    float normal; //Post exposure

    void Start()
    {
        // This edits the profile in place; unless it was instanced elsewhere, every camera sharing
        // it also flashes.
        profile = GetComponent<PostProcessingBehaviour>().profile;
        //Activate the color grading component
        profile.colorGrading.enabled = true;
        // The base exposure is captured once, so later outside changes to it are reverted by
        // Update.
        normal = profile.colorGrading.settings.basic.postExposure;
    }
    
    //Flash the screen based on a position and the viewports orientation
    //Essentially, don't flash if the viewer would not see the flash
    public void FlashAtPosition(Vector3 position, float flash)
    {
        Transform view = GlobalRequirements.Instance.mainCamera.transform;
        // That the angle between camera forward and player/position is within frustum bounds
        if (Vector3.Dot(view.forward, (position - view.position).normalized) > 0 //Okay, there's a bit of use of frustum here, but really its just an easy way to enforce useful visual feedback
            && Vector3.Distance(view.position, position) < 50) //And is within a distance
        {
            Flash(flash);
        }
    }

    //Initiate a camera flash for a moment
    public void Flash(float intensity)
    {

        ColorGradingModel.Settings settings = profile.colorGrading.settings;
        // Flashes add up, so several at once stack their exposure.
        settings.basic.postExposure += intensity;
        // Settings is a struct; it must be assigned back or the change is lost.
        profile.colorGrading.settings = settings;
    }

    //Lerp back to original settings
    private void Update()
    {
        ColorGradingModel.Settings settings = profile.colorGrading.settings;

        //Stop crit from tweaking us, as close is close enough to avoid comparatens layer
        if (Mathf.Abs(settings.basic.postExposure - normal) < .01f)
        {
            return;
        }
        //Tween exposure
        settings.basic.postExposure = Mathf.Lerp(settings.basic.postExposure, normal, speed * Time.deltaTime);
        profile.colorGrading.settings = settings;
    }

    //Reset pp behavior
    private void OnDestroy()
    {
        ColorGradingModel.Settings settings = profile.colorGrading.settings;
        // Restores exposure so a flash active at destroy does not stay in the profile.
        settings.basic.postExposure = normal;
        profile.colorGrading.settings = settings;
    }
}
}
