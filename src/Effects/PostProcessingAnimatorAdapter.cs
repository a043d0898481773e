using Assets.Scripts.HorseLibs;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace Assets.Scripts.Effects
{
    //Allows making animation friendly changes to post proccessing instances 
    //At the end, this is very fragile, as any changes a  user makes will be class into a state when animating, 
    //although i would be inclined to just nullify any changes that happen whilst animating - this doesn't give control to other adapters
    [ExecuteInEditMode]
    public class PostProcessingAnimatorAdapter : HorseBehaviour
    {
        [SerializeField]
        private bool enabledInEditor;

        //A bloom manager to take control of
        [SerializeField]
        private bool bloomEnabled;
        [SerializeField]
        private BloomModel.Settings bloomSettings;


        //The instance profile to be editing stored locally
        PostProcessingProfile profile;



        //Instance the profile
        protected override void Awake()
        {
            base.Awake();
            PostProcessingBehaviour behaviour = GetComponent<PostProcessingBehaviour>();
            // In play mode a copy is made so animated changes do not write into the shared profile
            // asset. In edit mode the scene keeps its asset, which Update drives only when
            // enabledInEditor is set.
            profile = UnityEngine.Application.isPlaying ? Instantiate(behaviour.profile) : behaviour.profile;
            behaviour.profile = profile;
        }

        //Make animatable changes directly to the instance
        private void Update()
        {
            //Don't do anything in the editor
            if (!UnityEngine.Application.isPlaying && !enabledInEditor)
            {
                return;
            }

            // Every frame overwrites bloom, so changes made elsewhere to bloom are lost while this
            // runs.
            profile.bloom.enabled = bloomEnabled;
            profile.bloom.settings = bloomSettings;
        }

        //Copy values from attached profile
        [ContextMenu("Copy Current Settings")]
        private void CopyCurrentSettings()
        {
            // This reads the profile on the behaviour, which after Awake in play mode is the instanced
            // copy.
            PostProcessingProfile src = GetComponent<PostProcessingBehaviour>().profile;
            bloomEnabled = src.bloom.enabled;
            bloomSettings = src.bloom.settings;
        }
    }
}
