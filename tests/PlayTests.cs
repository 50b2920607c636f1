/*
 * Tests for play inside a room: the day cycle, enemy spawning, movement from input, the plant's
 * targeting and attacks, animator state, sound reload and profile files. Program.Wait and
 * PlayerLoop.Frame advance time, so expected values follow from the seconds passed.
 */
using Cyvavik.Game.CubeDino;
using Mirror;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Object = UnityEngine.Object;

public class PlayTests : GameTest
{
    [Fact]
    public void DayCycleTurnsUntilAutoRestartIsOff()
    {
        Room room = Create();
        DayCycle cycle = room.GetComponent<DayCycle>();
        DayCycleConnect connect = room.GetComponent<DayCycleConnect>();
        var heard = new List<string>();
        connect.OnServerDay.AddListener(() => heard.Add("server day"));
        connect.OnClientDay.AddListener(() => heard.Add("client day"));
        connect.OnServerNight.AddListener(() => heard.Add("server night"));
        connect.OnClientNight.AddListener(() => heard.Add("client night"));
        // One-second phases: day opens, night starts at 1 s and day returns at 2 s, so the checks
        // at 1.5 s and 2.5 s fall mid-phase.
        Program.Set(cycle, "_dayTime", 1f);
        Program.Set(cycle, "_nightTime", 1f);

        cycle.SrvStartCycle();
        Program.Wait(1.5f);
        Assert.False(cycle.IsDay);
        Program.Wait(1);
        Assert.True(cycle.IsDay);
        Assert.Equal(new[] { "server day", "client day", "server night", "client night", "server day", "client day" }, heard);

        // With auto restart off the running day ends, leaving IsDay false, yet no further event is
        // heard, so the count stays at six.
        Program.Set(cycle, "_isAutoRestartCycle", false);
        Program.Wait(3);
        Assert.False(cycle.IsDay);
        Assert.Equal(6, heard.Count);
    }

    [Fact]
    public void SpawnerPutsEnemiesAroundItAtItsHeight()
    {
        EnamySpawner spawner = Program.InRoom<EnamySpawner>(Create());
        spawner.transform.position = new Vector3(10, 5, 10);

        spawner.SrvSpawn(3);
        Enamy[] enemies = NetworkServer.spawned.Values.Select(identity => identity.GetComponent<Enamy>()).Where(enemy => enemy).ToArray();
        Assert.Equal(3, enemies.Length);
        Assert.All(enemies, enemy =>
        {
            Assert.Equal(5, enemy.transform.position.y);
            // Enemies keep the spawner's height and land up to 10 units from it on x and z.
            Assert.InRange(enemy.transform.position.x, 10, 20);
            Assert.InRange(enemy.transform.position.z, 10, 20);
        });
    }

    [Fact]
    public void OwnedActivePlayerTurnsAndWalksOnTheGround()
    {
        Room room = Create();
        Transform ann = PlayerOf(room, Program.Local).transform, bob = PlayerOf(room, Join(room, "Bob")).transform;
        Input.SetAxis("Vertical", 1);
        Input.SetAxis("Mouse X", 90);
        // In the one active 0.1 s frame the yaw reaches 90 and the 0.5 step lands on +x, so the
        // turn is applied before the move; the inactive second frame changes nothing.
        PlayerLoop.Frame(0.1f);
        ann.GetComponent<MovementConnect>().IsActive = false;
        PlayerLoop.Frame(0.1f);
        Input.SetAxis("Vertical", 0);
        Input.SetAxis("Mouse X", 0);

        Assert.Equal(90, ann.eulerAngles.y);
        Assert.Equal(0.5, ann.position.x, 3);
        Assert.Equal(0, ann.position.y);
        Assert.Equal(0, ann.position.z, 3);
        Assert.Equal(new Vector3(), bob.position);
        Assert.Equal(new Vector3(), bob.eulerAngles);
    }

    [Fact]
    public void PlantTakesTheClosestTargetInRange()
    {
        Room room = Create();
        Plant plant = Program.InRoom<Plant>(room);
        Plant near = Enemy(room, 10), far = Enemy(room, 12), outside = Enemy(room, 20);

        // Neither null nor the enemy at 20 is accepted as target, while FindTarget picks the one
        // at 10 over the one at 12.
        plant.CmdFindTarget(null);
        plant.CmdFindTarget(outside.netIdentity);
        Assert.False(plant.Target);
        plant.FindTarget();
        Assert.Same(near.netIdentity, plant.Target);

        Object.Destroy(near.gameObject);
        // When the target is destroyed, the next frame retargets to the nearest remaining enemy.
        PlayerLoop.Frame(Program.FrameTime);
        Assert.Same(far.netIdentity, plant.Target);
    }

    [Fact]
    public void PlantHitsOncePerCooldownWithinDistanceUntilTheTargetDies()
    {
        Room room = Create();
        Plant plant = Program.InRoom<Plant>(room);
        NavMeshAgent agent = plant.GetComponent<NavMeshAgent>();
        Plant enemy = Enemy(room, 10);
        PlayerLoop.Frame(Program.FrameTime);
        Assert.Equal(new Vector3(), agent.destination);

        plant.Abilities["J K L Space"].OnActive.Invoke();
        PlayerLoop.Frame(Program.FrameTime);
        // The first hit lands in the ability's frame and takes 25; the next waits until between
        // 0.5 s and 1.1 s later.
        Assert.Equal(enemy.transform.position, agent.destination);
        Assert.Equal(75, enemy.Health);
        Program.Wait(0.5f);
        Assert.Equal(75, enemy.Health);
        Program.Wait(0.6f);
        Assert.Equal(50, enemy.Health);

        plant.Abilities["U I O Space"].OnActive.Invoke();
        plant.Abilities["J K O Space"].OnActive.Invoke();
        // With Distance 9 the enemy at 10 is out of reach, so a full cooldown passes without a
        // hit.
        plant.Distance = 9;
        Program.Wait(1.1f);
        Assert.Equal(50, enemy.Health);
        plant.Abilities["U I O Space"].OnActive.Invoke();
        PlayerLoop.Frame(Program.FrameTime);
        Assert.Equal(new Vector3(), agent.destination);
        plant.Abilities["J K O Space"].OnActive.Invoke();
        plant.Distance = 15;
        PlayerLoop.Frame(Program.FrameTime);
        // With Distance 15 the hit lands while the destination stays at the origin.
        Assert.Equal(25, enemy.Health);
        Assert.Equal(new Vector3(), agent.destination);

        // A Health change made while the server is inactive is ignored; set to 0 on the server,
        // the enemy is destroyed and unspawned.
        NetworkServer.active = false;
        enemy.Health = 0;
        NetworkServer.active = true;
        Assert.Equal(25, enemy.Health);
        enemy.Health = 0;
        Assert.False(enemy);
        Assert.DoesNotContain(enemy.netId, NetworkServer.spawned.Keys);
    }

    // An enemy from the room's spawner that stands still, at x on the plant's line.
    private static Plant Enemy(Room room, float x)
    {
        // The spawner's first variant is used; its Plant component is returned so tests can read
        // Health and netIdentity.
        Enamy enemy = Object.Instantiate(Program.InRoom<EnamySpawner>(room).EnamyVariant[0]);
        enemy.transform.position = new Vector3(x, 0, 0);
        NetworkServer.Spawn(enemy.gameObject);
        Plant plant = enemy.GetComponent<Plant>();
        plant.State = Plant.StateEnum.Back;
        return plant;
    }

    [Fact]
    public void AnimatorStateAndSoundWithReload()
    {
        Player player = PlayerOf(Create(), Program.Local);
        player.GetComponent<PlayerAnimator>().SrvSetState(3);
        Assert.Equal(3, player.GetComponent<Animator>().GetInteger("State"));

        var clip = new AudioClip { name = "Roar" };
        SoundPlayer sound = player.GetComponent<SoundPlayer>();
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        sound.Play(clip);
        sound.Play(clip);
        Program.Wait(0.5f);
        sound.Play(clip);
        Program.Wait(0.6f);
        // Plays at 0, 0, 0.5 and 1.1 s write two lines: only the first and the last get through
        // the reload.
        sound.Play(clip);
        Console.SetOut(console);
        Assert.Equal("sound: Roar\nsound: Roar\n", output.ToString());
    }

    [Fact]
    public void ProfileSavesAndLoadsAndAMissingOrCorruptFileIsRewritten()
    {
        // A fresh temp folder keeps files from other runs out of the checks.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Profile profile = Program.Local.GetComponent<Profile>();
        profile.Id = 7;
        JSONController.Save(profile, "Profile");
        Assert.Equal("{\"_name\":\"Ann\",\"_id\":7}", File.ReadAllText(Application.persistentDataPath + "/Profile.json"));
        profile.Name = "Bob";
        JSONController.Load(ref profile, "Profile");
        Assert.Equal("Ann", profile.Name);
        Assert.Equal(7, profile.Id);

        File.WriteAllText(Application.persistentDataPath + "/Bad.json", "{\"_id\":");
        foreach (string name in new[] { "Missing", "Bad" })
        {
            // A missing or corrupt file keeps the current values and is rewritten with them.
            JSONController.Load(ref profile, name);
            Assert.Equal(7, profile.Id);
            Assert.Equal("{\"_name\":\"Ann\",\"_id\":7}", File.ReadAllText(Application.persistentDataPath + "/" + name + ".json"));
        }
    }
}
