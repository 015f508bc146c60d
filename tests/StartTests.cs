/*
 * Runs the example start flow and checks that it reaches the Forest scene, spawns the player
 * within 0.75 units of the first spawn point, and logs no errors.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void TheExampleFlowReachesTheLevelAndSpawnsThePlayerAtTheSpawnPoint()
    {
        var level = Level();
        Assert.Equal("Forest", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(Vector3.Distance(level.playerController.transform.position, level.spawnPoints[0].position) <= 0.75f);
        Assert.Empty(Debug.errors);
    }
}
