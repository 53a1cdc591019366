using UnityEngine;

// The screen between levels: the level's results, where monsters evolve.
public static class SceneMenuEvolve
{
    public const string NAME = "SceneMenuEvolve";

    public static void Build_()
    {
        GameObject camera = Build.Root("CameraMenu");
        camera.tag = "MainCamera";
        Camera cam = camera.AddComponent<Camera>();
        cam.orthographicSize = 90;
        camera.transform.position = new Vector3(0, 0, -100);
        Build.Activate(camera);
    }
}
