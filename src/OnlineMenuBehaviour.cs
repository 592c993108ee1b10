using System;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X.Entities;

/// <summary>
/// The classic game's menu ("OnlineMenu"): joins an open classic room at the checked level, or
/// creates one with that level and the skin checked in the skins grid, then goes to the game scene.
/// </summary>
public class OnlineMenuBehaviour : MonoBehaviour
{
    private SFS sfsClient;

    private void Awake()
    {
        sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
    }

    public void CreateOrJoin()
    {
        MenuControllerBehaviour.instance.ShowProgressHud("Cargando");
        sfsClient.GetAvailableRooms(ConnectRoom);
    }

    void ConnectRoom(List<Room> list)
    {
        var connect = false;

        string level = CheckedName(this.transform.FindChild("DifficultGridPanel/DifficultGrid"));

        foreach (SFSRoom room in list)
        {
            // A classic room at the checked level with a free seat: fewer users than players,
            // e.g. fewer than 4 with MaxUsers 8. Only the first match is joined; with none, a new
            // room is created.
            if (room.GetVariable("tipo_trivial") != null && room.GetVariable("tipo_trivial").GetStringValue() == "TrivialClassicOnline" &&
                room.GetVariable("level").GetStringValue() == level &&
                room.UserCount < room.MaxUsers / 2)
            {
                MenuControllerBehaviour.instance.ShowProgressHud("entrando_en_sala");
                connect = true;

                sfsClient.JoinGame(room.Name, success =>
                {
                    ProgressHUD.instance.Hide();
                    if (success)
                    {
                        MenuControllerBehaviour.instance.AvanceToMenuInOtherScene("TrivialGamePlay", "MenuBuyBoletos");
                    }
                });

                break;
            }
        }

        if (!connect)
            Create(level);
    }

    void Create(string level)
    {
        // MaxUsers is twice the players: 4 players in a classic room.
        sfsClient.maxPlayers = 8;
        string roomName = NGUITools.StripSymbols("Mesa clasica de " + Account.instance.UserName);

        Dictionary<string, object> roomSettings = new Dictionary<string, object>();
        roomSettings.Add("level", level);
        roomSettings.Add("tipo_trivial", "TrivialClassicOnline");
        roomSettings.Add("skin", CheckedName(GetComponentInChildren<SkinsGridBehaviour>().transform));
        roomSettings.Add("owner", Account.instance.userid);
        roomSettings.Add("isActive", true);
        roomSettings.Add("guid", (String.Empty));
        roomSettings.Add("disconnectedPlayers", (String.Empty));

        sfsClient.CheckGameExists(roomName, exists =>
        {
            if (exists)
            {
                sfsClient.GetAvailableRooms(roomsList =>
                {
                    // k counts the base name too, so with "X" and "X (1)" taken the new name is "X
                    // (2)".
                    int k = 0;
                    foreach (SFSRoom room in roomsList)
                    {
                        if (room.Name.StartsWith(roomName))
                        {
                            k++;
                        }
                    }

                    CreateGame(String.Format("{0} ({1})", roomName, k), roomSettings);
                });
            }
            else
            {
                CreateGame(roomName, roomSettings);
            }
        });
    }

    private void CreateGame(string gameName, Dictionary<string, object> gameSettings)
    {
        MenuControllerBehaviour.instance.ShowProgressHud("Creating room");

        sfsClient.CreateGame(gameName, gameSettings, success =>
        {
            if (success)
            {
                MenuControllerBehaviour.instance.AvanceToMenuInOtherScene("TrivialGamePlay", "MenuBuyBoletos");
                sfsClient.CallRoomExtension("setVaraiblesToGlobalRequest", gameName);
            }
            else
            {
                ProgressHUD.instance.Hide();
            }
        });
    }

    /// <summary>
    /// The name of the checked box below grid (levels and skins are named by their progid); if
    /// several are checked, the last one found wins.
    /// </summary>
    private string CheckedName(Transform grid)
    {
        string checkedName = string.Empty;
        foreach (UICheckbox cb in grid.GetComponentsInChildren<UICheckbox>())
        {
            if (cb.isChecked)
            {
                checkedName = cb.gameObject.name;
            }
        }
        return checkedName;
    }
}
