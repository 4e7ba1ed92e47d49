/*
 * Transition tip showing an image fetched from the web server. Initialise hides the renderer and
 * requests the image, and the renderer is shown only once a texture arrives.
 */
using UnityEngine;

public class SceneTransitionCustomFromWeb : SceneTransitionTipsBase
{
    public Renderer WebTextureRenderer;

    
    public override void Initialise()
    {
        WebTextureRenderer.enabled = false;
        
        string wwwUrl = GameGlobals.WebServerAddrHttp + "/screenTransitionTip.php?";
        
        // The callback returns false when the request errors or yields no texture, which marks the
        // attempt unsuccessful. It returns true only after the texture is on the material and the
        // renderer is enabled.
        WWWUtility.RepeatIfUnsucessfulJob(wwwUrl, www =>
                                          {
                                              if (www.error != null)
                                              {
                                                  Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                                                  return false;
                                              }
                                              
                                              if (!www.texture)
                                              {
                                                  Debug.LogError("Missing image");
                                                  return false;
                                              }
                                              
                                              WebTextureRenderer.material.mainTexture = www.texture;
                                              WebTextureRenderer.enabled = true;
                                              
                                              return true;
                                          } 
                                          
                                         );
    }
}
