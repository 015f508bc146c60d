using System;
using System.IO;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh engine, its own save and prefs folders, and the example's scenes and prefabs.
public abstract class GameTest
{
    protected GameTest()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(dir, "Data"));
        Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", Path.Combine(dir, "Prefs"));
        Scenes.Register();
    }

    protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    // The menu scene after its first frame; connected to the lobby unless told otherwise.
    protected static LaunchManager Menu(bool connect = true)
    {
        SceneManager.LoadScene(0);
        Engine.Step();
        var launch = Find<LaunchManager>();
        if (connect)
        {
            launch.StartConnect();
            Engine.Run(0.5f);
        }
        return launch;
    }

    // A level entered the way a user gets there: a new (or, saved, a continued) server on the first map, then Start Game.
    protected static LevelManager Level(bool saved = false)
    {
        var launch = Menu();
        launch.CreateServer(saved);
        launch.OnCreateRoomButtonClicked();
        Engine.Run(0.5f);
        launch.StartGame();
        Engine.Run(1.5f);
        return Find<LevelManager>();
    }

    // A prefab spawned over the network, as the game spawns what it later removes with PhotonNetwork.Destroy.
    protected static GameObject Spawn(GameObject prefab, Vector3 at)
    {
        Resources.Register(prefab.name, prefab);
        return Photon.Pun.PhotonNetwork.Instantiate(prefab.name, at, Quaternion.identity);
    }

    // The local player spawned in a level.
    protected static PlayerController Player()
    {
        return Level().playerController;
    }
}

// The damage the last DamageCollision RPC to a player carried, as his own client receives it.
public class DamageLog : MonoBehaviour
{
    public float damage;

    [PunRPC]
    void DamageCollision(Vector3 dir, Vector3 point, int bone, float force, float damage) { this.damage = damage; }
}
