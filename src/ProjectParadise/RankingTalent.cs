using SimpleJSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectParadise {
    public class RankingTalent : SingletonMonoBehaviour<RankingTalent> {
        [SerializeField]
        GameObject _rankTalentScreen;
        [SerializeField]
        private List<GameObject> _listSlots = new List<GameObject>();
        [SerializeField]
        private RankingTalentPopup _popup;
        [SerializeField]
        private GameObject _prefabParticle;
        [SerializeField]
        private Transform _anchorParticle;
        [SerializeField]
        private Transform _canvas;

        public void ShowRankingTalent() {
            GUIManager.Instance.CloseTopBar();
            int j = 0;
            int i = 1;
            transform.SetAsLastSibling();

            StartCoroutine(ShowParticle());
            if (PersistentData.Instance.IsMultiplayer) {
                List<ExitGames.Client.Photon.LoadBalancing.Player> aList = GameMultiplayerClient.Instance.PlayersListInRoom();
                List<ExitGames.Client.Photon.LoadBalancing.Player> bList = new List<ExitGames.Client.Photon.LoadBalancing.Player>(aList);

                for (int b = 0; b < bList.Count - 1; b++) {
                    for (int c = b + 1; c < bList.Count; c++) {
                        int aTotal = GameMultiplayerClient.Instance.GetPlayerTotalPoints(bList[b]);
                        int bTotal = GameMultiplayerClient.Instance.GetPlayerTotalPoints(bList[c]);
                        if (aTotal < bTotal) {
                            ExitGames.Client.Photon.LoadBalancing.Player aux = bList[b];
                            bList[b] = bList[c];
                            bList[c] = aux;
                        }
                    }
                }

                foreach (ExitGames.Client.Photon.LoadBalancing.Player player in bList) {
                    _listSlots[j].GetComponent<SlotRankingTalent>().ShowSlotOnline(player, i);
                    j++;
                    i++;
                }

            } else {
                List<Player> aList = new List<Player>(GameManager.Instance.PlayersListOffline);

                for (int b = 0; b < aList.Count - 1; b++) {
                    for (int c = b + 1; c < aList.Count; c++) {

                        if (aList[b].GetTotalPoints() < aList[c].GetTotalPoints()) {
                            Player aux = aList[b];
                            aList[b] = aList[c];
                            aList[c] = aux;
                        }
                    }
                }

                foreach (Player player in aList) {
                    _listSlots[j].GetComponent<SlotRankingTalent>().ShowSlotOffline(player, i);
                    j++;
                    i++;
                }

                StartCoroutine(WaitToContinue());

            }
            _rankTalentScreen.SetActive(true);
        }

        public void ContinueGame() {
            StopAllCoroutines();
#if UNITY_WEBGL
            AudioController.Play("0024_ui_feedback_13");
#else
    AudioController.Play("0024_ui_feedback_13",true);
#endif

            _rankTalentScreen.SetActive(false);
            GameManager.Instance.ContinueGame();
        }

        public void ExitGame() {
            GameManager.Instance.EndGameAndAbandomRoom();
        }

        public void CloseRankScreen() {
            _rankTalentScreen.SetActive(false);
        }


        public void ShowDecisionPopup() {
            if (PersistentData.Instance.IsMultiplayer) {
                if (GameMultiplayerClient.Instance.LocalPlayer.IsMasterClient) {
                    _popup.Open(
                        LanguageManager.LoadText("Gameplay", "GameCompleted"),
                        ContinueGame,
                        () => {
                            StartCoroutine(
                                SavePlayersTalent()
                            );
                        }
                    );
                } else {
                    _popup.Open(
                        LanguageManager.LoadText("Gameplay", "PleaseWaitHost") + "\n"
                        + LanguageManager.LoadText("Gameplay", "BackToMainMenu")+ "?",
                        GameManager.Instance.LoadMainMenu,
                        null
                    );
                }
            } else {
                _popup.Open(
                    LanguageManager.LoadText("Gameplay", "GameCompleted"),
                    ContinueGame,
                    () => {
                        StartCoroutine(
                            SavePlayersTalent()
                        );
                    }
                );
            }
        }

        IEnumerator SavePlayersTalent() {
            if (PersistentData.Instance.IsMultiplayer) {
                List<ExitGames.Client.Photon.LoadBalancing.Player> players = GameMultiplayerClient.Instance.PlayersListInRoom();
                foreach (ExitGames.Client.Photon.LoadBalancing.Player p in players) {
                    if (!p.IsMasterClient) {
                        bool done = false;
                        string nickName = p.Name.Split(new[] { "@" }, System.StringSplitOptions.None)[0];
                        WWWForm form = new WWWForm();
                        form.AddField("screenName", nickName);
                        form.AddField("groupId", NetworkConnection.Instance.NameGroup);
                        NetworkConnection.Instance.ToExternalServer("student/listFromGroup", form, (string data) => {
                            JSONNode response = JSON.Parse(data);
                            if (response["result"]["code"].AsInt == 0) {
                                int talent = response["result"]["data"][0]["talent_points"].AsInt;
                                Debug.Log("TESTE PLAYER " + p.Name + " TALENT: " + talent);
                                int totalPoints = GameMultiplayerClient.Instance.GetPlayerTotalPoints(p);
                                int total = talent + totalPoints;
                                Debug.Log("TESTE PLAYER " + p.Name + " TOTAL TALENT: " + total);
                                NetworkConnection.Instance.SetDataTalent(nickName, total);
                            } else {
                                PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
                            }
                            done = true;
                        });

                        while (!done) {
                            yield return 0;
                        }
                    }
                }
            } else {
                bool done = false;
                NetworkConnection.Instance.ToExternalServer("student", null, (string data) => {
                    JSONNode response = JSON.Parse(data);
                    if (response["result"]["code"].AsInt == 0) {
                        int talent = response["result"]["data"][0]["talent_points"].AsInt;
                        Debug.Log("TESTE PLAYER TALENT: " + talent);
                        int total = talent + GameManager.Instance.HumanPlayer.GetTotalPoints();
                        Debug.Log("TESTE PLAYER TOTAL TALENT: " + total);
                        NetworkConnection.Instance.SetDataTalent(total);
                    } else {
                        PopUpManager.Instance.Open(string.Empty, LanguageManager.LoadText("General", "ConnectionProblem"), "OK", PopupType.Generic);
                    }
                    done = true;
                });

                while (!done) {
                    yield return 0;
                }
            }
        }

        IEnumerator WaitToContinue() {
            yield return new WaitForSeconds(60);
            if (GameManager.Instance.GameEnded) {
                ContinueGame();
            }
        }

        IEnumerator ShowParticle() {
            yield return new WaitForSeconds(1);
            GameObject particle = Instantiate(_prefabParticle, _anchorParticle.position, transform.rotation) as GameObject;
            particle.transform.SetParent(_canvas);
            particle.transform.localScale = transform.localScale;
            particle.transform.Translate(0, 0, -50);
        }


    }
}
