/*
 * Test harness that times two ways of loading every file in persistentDataPath/TestImages into
 * textures: File.ReadAllBytes with LoadImage, or WWW file URLs. Start waits for the A key, then
 * calls test. OnGUI draws the textures loaded so far as a grid of 20-pixel tiles.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Collections;

public class IconLoadingTest : MonoBehaviour {

    float timer; 
    List<Texture2D> textures = new List<Texture2D>();

    IEnumerator Start() {

        while (!Input.GetKey(KeyCode.A)) yield return null;

        test();
    }

    void test() {
    }

    IEnumerator SpawnIconsFS() {
        int counter = 0;
        timer = Time.timeSinceLevelLoad;

        string[] files = Directory.GetFiles(Application.persistentDataPath + "/TestImages/");
        foreach (string file in files) {
            byte[] bytes = File.ReadAllBytes(file);

            // LoadImage resizes the texture to the image's own size, so the starting 30x30 does
            // not limit it.
            Texture2D newTex = new Texture2D(30, 30);
            newTex.LoadImage(bytes);
            textures.Add(newTex);
            
            counter++;
            // Yields one frame per file, so the measured time includes at least one frame per
            // image.
            yield return null;
        }

        AyLog.LogWarning("took " + (Time.timeSinceLevelLoad - timer) + "s");
        yield return null;
    }

    IEnumerator SpawnIcons() {
        int counter = 0;
        timer = Time.timeSinceLevelLoad;

        string[] files = Directory.GetFiles(Application.persistentDataPath + "/TestImages/");
        foreach (string file in files) {
            WWW www = new WWW("file://" + file);
            yield return www;
            textures.Add(www.texture);
            counter++;
        }


        AyLog.LogWarning("took " + (Time.timeSinceLevelLoad - timer) + "s");
        yield return null;
    }

    void OnGUI() {
        int tileWidth = 20;
        int gridWidth = 20;

        for (int i = 0; i < textures.Count; i++) {
            // Fills columns first: index i goes to column i / 20 and row i % 20. For example, i =
            // 45 is drawn at x 50, y 110.
            if(textures[i] != null) GUI.DrawTexture(new Rect(10 + tileWidth*(i / gridWidth), 10 + tileWidth*(i % gridWidth), tileWidth, tileWidth), textures[i]);
        }
    }
}
