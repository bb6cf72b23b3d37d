/*
 * Captures gameplay screenshots into four numbered slots, cycles them in a preview, and shares or
 * saves the chosen one. TakeScreenshot only raises a flag, and LateUpdate turns it into the
 * RecordFrame coroutine. RecordFrame waits for the end of the frame, copies the screen into a new
 * texture and stores it, replacing the slot's earlier texture if there was one. OpenScreenshotMenu
 * and SetCurrentScreenshot then choose the texture and slot type that the share methods and
 * SaveImage read. The target UI images belong to an NRGameController that is found once by tag and
 * shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DoozyUI;
using NuclearReaction;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SA.Common.Pattern;


public class ScreenshotManager : MonoBehaviour
{
    
    public bool debugging;
    public TextEffectDetails textEffectDetails;
    public GameObject screenshotPanel;
    public AspectRatioFitter[] aspectRatio;
    
    /// <summary>
    /// Textures are kept in capture order, and screenshotExists records which slot each one belongs
    /// to. They are created in RecordFrame and destroyed when a slot is recaptured or in OnDisable.
    /// </summary>
    internal List<Texture2D> screenshotTextures = new List<Texture2D>();

    private static  NRGameController gameController = null;

    /// <summary>
    /// Maps each slot 0 to 3 to an index in screenshotTextures, or to -1 while that slot has no
    /// capture. Slots 0 and 1 are labelled and messaged as the best burst and series, slot 2 as the
    /// victory shot, and slot 3 as custom.
    /// </summary>
    internal int[] screenshotExists = {-1, -1, -1, -1};
    /// <summary>
    /// currentShareScreenshot is the texture index that every share method reads; screenshotType is
    /// the slot, and it picks the message text.
    /// </summary>
    private int currentShareScreenshot = -1;
    private int screenshotType = -1;

    /// <summary>
    /// A 1-based slot number. RecordFrame reads it only after its wait, so the value current at the
    /// end of the frame is the one used.
    /// </summary>
    internal int takeScreenshotNumber;
    private bool takeScreenshot;


    /// <summary>
    /// Looks the controller up only once because the field is static. The scene must contain an
    /// object tagged GameController that carries an NRGameController.
    /// </summary>
    public void Start()
    {
        if (gameController == null)
        {
            gameController = GameObject.FindWithTag("GameController").GetComponent<NRGameController>();
        } 
    }

    /// <summary>
    /// Gives every aspect fitter the camera's aspect so full-screen captures are shown without
    /// stretching.
    /// </summary>
    private void SetPanelRatio()
    {
        int aspectRatioArrayLength = aspectRatio.Length;
        var cameraAspect = Camera.main.aspect;

        for (int i = 0; i < aspectRatioArrayLength; i++)
        {
            aspectRatio[i].aspectRatio = cameraAspect;
        }
    }
    
    /// <summary>
    /// Defers the capture so the screen is read after the frame is drawn. Several calls within one
    /// frame lead to a single capture.
    /// </summary>
    public void TakeScreenshot(int screenshotNumber)
    {
        takeScreenshotNumber = screenshotNumber;
        takeScreenshot = true;
    }
    
    public void LateUpdate()
    {
        if (takeScreenshot)
        {
            takeScreenshot = false;
            StartCoroutine(RecordFrame());
        }
    }

    /// <summary>
    /// Loops forever, showing each texture for half a second and pausing another half second after
    /// the last, so the caller must stop the coroutine. With no textures it hides the panel and
    /// ends at once.
    /// </summary>
    internal IEnumerator DisplayScreenshots()
    {
        if (screenshotTextures.Count != 0)
        {
            SetPanelRatio();
            
            while (true)
            {
                for (int i = 0; i < screenshotTextures.Count; i++)
                {
                    gameController.screenshotImage.texture = screenshotTextures[i];
                    yield return NRGameController.waitForHalfSecond;
                }

                yield return NRGameController.waitForHalfSecond;
            }
        }
        else
        {
            screenshotPanel.SetActive(false);
        }
    }

    /// <summary>
    /// newScreenshot is a slot from 0 to 3, not a texture index. An empty slot sets
    /// currentShareScreenshot to -1 and logs an error.
    /// </summary>
    public void SetCurrentScreenshot(int newScreenshot)
    {
        AnalyticsManager.Instance().ScreenshotSelected(newScreenshot);
        currentShareScreenshot = screenshotExists[newScreenshot];
        screenshotType = newScreenshot;
        
        if (currentShareScreenshot != -1)
        {
            gameController.screenshotShareImage.texture = screenshotTextures[currentShareScreenshot];
        }
        else
        {
            Debug.LogError("Current Share Screenshot Value -1");
        }
    }
    
    
    #region ShareMethods

        /// <summary>
        /// Each share method sends the texture at currentShareScreenshot, so SetCurrentScreenshot
        /// or OpenScreenshotMenu must first set it to a real index. The last argument selects the
        /// target app.
        /// </summary>
        public void FacebookShare()
        {
            AndroidSocialGate.StartShareIntent("Nuclear Reaction", "Check out my gameplay screenshot", screenshotTextures[currentShareScreenshot], "facebook.katana");
            
        }
        
        public void TwitterShare()
        {
            AndroidSocialGate.StartShareIntent("Nuclear Reaction", "Check out my gameplay screenshot", screenshotTextures[currentShareScreenshot], "twi");
        }
        
        public void InstagramShare()
        {
            AndroidInstagramManager.Instance.Share(screenshotTextures[currentShareScreenshot], "Check out my gameplay screenshot");
        }
        public void GooglePlusShare()
        {
            AndroidSocialGate.StartShareIntent("Nuclear Reaction", "Check out my gameplay screenshot", screenshotTextures[currentShareScreenshot], "com.google.android.apps.plus");
        }
        
        public void WhatsAppShare()
        {
            AndroidSocialGate.StartShareIntent("Nuclear Reaction", "Check out my gameplay screenshot", screenshotTextures[currentShareScreenshot], "com.whatsapp");
        }
        
        public void SnapchatShare()
        {
            AndroidSocialGate.StartShareIntent("Nuclear Reaction", "Check out my gameplay screenshot", screenshotTextures[currentShareScreenshot], "com.snapchat");
        }
        /// <summary>
        /// The subject and body follow screenshotType and use the highest burst or series name and
        /// count from TextEffectManager. A type outside 0 to 3, including the initial -1, sends
        /// nothing.
        /// </summary>
        public void EmailShare()
        {
	        switch (screenshotType)
	        {
		        case 0 :
			        UM_ShareUtility.SendMail("Nuclear Reaction: " + TextEffectManager.highestBurstName + " screenshot!", "Hey, I got a " + TextEffectManager.highestBurstName +" achievement by bursting " + TextEffectManager.highestBurstValue + " atoms in parallel!", null, screenshotTextures[currentShareScreenshot]);
			        break;
		        case 1 :
			        UM_ShareUtility.SendMail("Nuclear Reaction : " + TextEffectManager.highestSeriesName + " screenshot!", "Hey, I got a " + TextEffectManager.highestSeriesName +" achievement by continuous " + TextEffectManager.highestSeriesValue + " bursts!", null, screenshotTextures[currentShareScreenshot]);
			        break;
		        case 2 :
			        UM_ShareUtility.SendMail("Nuclear Reaction: Victory Screenshot", "Hey, I won a game in Nuclear Reaction. Check out the victory shot!", null, screenshotTextures[currentShareScreenshot]);
			        break;
		        case 3 :
			        UM_ShareUtility.SendMail("Blasting atoms in Nuclear Reaction!", "Hey, check out my gameplay screenshot. #NuclearReaction",null, screenshotTextures[currentShareScreenshot]);
			        break;
	        }
        }

        /// <summary>
        /// Uses the same messages as EmailShare but passes no target app.
        /// </summary>
        public void DefaultShare()
        {
            AnalyticsManager.Instance().ScreenshotShareClicked();
            switch (screenshotType)
            {
                case 0 :
	                AndroidSocialGate.StartShareIntent("Nuclear Reaction", "Hey, I got a " + TextEffectManager.highestBurstName +" achievement by bursting " + TextEffectManager.highestBurstValue + " atoms in parallel!", screenshotTextures[currentShareScreenshot], string.Empty); 
                    break;
                case 1 :
	                AndroidSocialGate.StartShareIntent("Nuclear Reaction", "Hey, I got a " + TextEffectManager.highestSeriesName +" achievement by continuous " + TextEffectManager.highestSeriesValue + " bursts!", screenshotTextures[currentShareScreenshot], string.Empty);
                    break;
                case 2 :
	                AndroidSocialGate.StartShareIntent("Nuclear Reaction", "Hey, I won a game in Nuclear Reaction. Check out the victory shot!", screenshotTextures[currentShareScreenshot], string.Empty);
                    break;
                case 3 :
	                AndroidSocialGate.StartShareIntent("Nuclear Reaction", "Hey, check out my gameplay screenshot. #NuclearReaction", screenshotTextures[currentShareScreenshot], string.Empty);
                    break;
            }
        }
        
        public void SaveImage()
        {
            UM_Camera.Instance.SaveImageToGalalry(screenshotTextures[currentShareScreenshot]);
        }
    #endregion
   
    /// <summary>
    /// Destroys every captured texture when the component is disabled.
    /// </summary>
    public void OnDisable()
    {
        for(int i = 0; i < screenshotTextures.Count; i++)
        {
            Destroy(screenshotTextures[i]);
        }
    }


    /// <summary>
    /// With two or more captures, it fills each used slot's thumbnail and label, hides unused
    /// slots, and shows the selection menu. With exactly one capture, it skips selection and opens
    /// the share menu for texture 0 as a victory shot. With none, it only logs an error.
    /// </summary>
    public void OpenScreenshotMenu()
    {
        int screenshotCount = screenshotExists.Length;

        int screenshotTexturesCount = screenshotTextures.Count;
        
        if (screenshotTexturesCount > 1)
        {
            for (int i = 0; i < screenshotCount; i++)
            {
                if (screenshotExists[i] != -1)
                {
                    if (debugging)
                    {
                        Debug.Log("Screenshot Index Value : " + screenshotExists[i]);
                    }
                    
                    gameController.screenshotDetails[i].screenshotSelectImage.texture = screenshotTextures[screenshotExists[i]];
                    
                    switch (i)
                    {
                        case 0:
                        {
                            // Values below 3 fall back to a fixed label instead of the achievement
                            // name; the series case below follows the same rule.
                            if (TextEffectManager.highestBurstValue >= 3)
                            {
                             gameController.screenshotDetails[i].screenshotSelectText.text =  TextEffectManager.highestBurstName;   
                            }
                            else
                            {
                                gameController.screenshotDetails[i].screenshotSelectText.text = "Blasts";
                            }
                            
                        }
                            break;
                        case 1:
                        {
                            if (TextEffectManager.highestSeriesValue >= 3)
                            {
                                gameController.screenshotDetails[i].screenshotSelectText.text =  TextEffectManager.highestSeriesName;   
                            }
                            else
                            {
                                gameController.screenshotDetails[i].screenshotSelectText.text = "Blast"; 
                            }
                        }
                            break;
                        case 2:
                        {
                            gameController.screenshotDetails[i].screenshotSelectText.text = "Final Blast!";
                        }
                            break;
                        case 3:
                        {
                            gameController.screenshotDetails[i].screenshotSelectText.text = "Custom";
                        }
                            break;
                    }
                    
                    gameController.screenshotDetails[i].screenshotHolder.SetActive(true);
                }
                else
                {
                    gameController.screenshotDetails[i].screenshotHolder.SetActive(false);
                }
            }
            
            AnalyticsManager.Instance().ScreenshotPanelOpened();
            UIManager.ShowUiElement("SelectScreenshotMenu", "Gameplay");
        }
        else if (screenshotTexturesCount == 1)
        {
            AnalyticsManager.Instance().ScreenshotPanelOpened();
            AnalyticsManager.Instance().ScreenshotSelected(2);
            screenshotType = 2;

	        currentShareScreenshot = 0;
        
		        gameController.screenshotShareImage.texture = screenshotTextures[currentShareScreenshot];
        
		        UIManager.ShowUiElement("ShareScreenshotMenu", "EndGame");
        } 
        else
        {
            Debug.LogError("No Screenshots Taken");
        }
        
    }

    
    /// <summary>
    /// Waiting for the end of the frame lets ReadPixels copy the fully rendered screen into a
    /// screen-sized RGB24 texture without mipmaps.
    /// </summary>
    private IEnumerator RecordFrame()
    {
        yield return new WaitForEndOfFrame();
        Texture2D  tempTexture = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
        tempTexture.ReadPixels(new Rect (0, 0, Screen.width, Screen.height), 0, 0, false);
        tempTexture.Apply();
        
        // A recaptured slot keeps its index. For example, with takeScreenshotNumber 3 and
        // screenshotExists[2] equal to 1, the new texture is inserted at index 1, which pushes the
        // old one to index 2. The old one is then destroyed and removed, so every other slot's
        // index stays valid.
        if (screenshotExists[(takeScreenshotNumber - 1)] != -1)
        {
            screenshotTextures.Insert(screenshotExists[(takeScreenshotNumber - 1)], tempTexture);
            Destroy(screenshotTextures[(screenshotExists[(takeScreenshotNumber - 1)] + 1)]);
            screenshotTextures.RemoveAt((screenshotExists[(takeScreenshotNumber - 1)] + 1));
        }
        else
        {
            // A slot's first capture is appended and its index recorded; for example, the third
            // texture taken gets index 2.
            screenshotTextures.Add(tempTexture);
            screenshotExists[(takeScreenshotNumber - 1)] = (screenshotTextures.Count - 1);
        }
    }
}
