/*
 * Rebuilds the player list UI from scratch. It destroys the old panels, then takes each player id
 * in the round and looks up that player's spawned network object on this client. For each one
 * found it creates a panel that shows the player's name and ready state and shares this
 * generator's RoundClient.
 */
using Cyvavik.Game.CubeDino;
using Mirror;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerPanelsGenerator : MonoBehaviour
{
    [SerializeField] private PlayerPanel _playerPanel;
    [SerializeField] private Transform _playerPanelsParent;
    public List<PlayerPanel> PlayerPanels = new List<PlayerPanel>();
    public RoundClient RoundClient;

    public void Generate()
    {
        foreach (PlayerPanel panel in PlayerPanels)
        {
            Destroy(panel.gameObject);
        }

        // Clearing the list leaves it holding only the panels created below.
        PlayerPanels.Clear();

        var players = RoundClient.Round.Players.Values
            .ToList();

        // The values are network ids of player objects.
        foreach (uint playerIdentity in players)
        {
            // Players not yet spawned on this client get no panel until Generate runs again.
            if (NetworkClient.spawned.TryGetValue(playerIdentity, out NetworkIdentity identity))
            {
                Player player = identity.GetComponent<Player>();

                PlayerPanel playerPanel =
                     Instantiate(_playerPanel.gameObject, _playerPanelsParent)
                    .GetComponent<PlayerPanel>();

                playerPanel.ChangeNameChange(player.Name);
                playerPanel.ChangeReady(player.IsReady);
                playerPanel.RoundClient = RoundClient;

                PlayerPanels.Add(playerPanel);
            }
        }
    }
}
