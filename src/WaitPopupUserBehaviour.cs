using CyteTec.Localization;
using System;
using UnityEngine;

//Monobehaviour que contiene el modelo y la informacion de cada usuario que aparece en la waitpopup
public class WaitPopupUserBehaviour : MonoBehaviour
{
     //Texture del Avatar
    private UITexture textureIcon;

    public UserInfo userInfo { get; private set; }

    //Buscamos el arhivo pefab 
    public static WaitPopupUserBehaviour NewInstance(int userId)
    {
        // The userId argument is not used; every call loads the same prefab from Resources and
        // returns its component, which is null if the prefab lacks this behaviour.
        GameObject userGo = Instantiate(Resources.Load("WaitPopup/User")) as GameObject;
        WaitPopupUserBehaviour component = userGo.GetComponent<WaitPopupUserBehaviour>();

        return component;
    }

    //Cambia la informacion del usuario a partir del Id da el estado del usuario (Pregunta/Contesta)
    public void Init(int id, bool state)
    {
        // userInfo is created in Awake, so Init must run after the object is instantiated; name
        // and avatar are only filled once the account info has loaded.
        userInfo.LoadInfo3(id, GameInfo.instance.GameObjects.GetId("experience_TriviaFun"), Config.instance.CONCRETE_GAME_NAME, "experience_TriviaFun", "achievement", 1, result =>
        {
        // Se cargar la imagen a partir de la URL que nos envia el server
        Texture2DCached.NewInstance(null, true).CacheUrl((string)userInfo.GetValue("URLavatar"), avatarTexture =>
        {
            //Si el avatar no es null , buscamos el tamaño que tendra en escena
            if (avatarTexture != null) {
                // The icon's starting local scale serves as the largest allowed size for the
                // avatar.
                Vector3 maxsize = textureIcon.transform.localScale;
                      
                // Each axis shrinks only when the texture is larger than the limit; for example a
                // 200x100 texture with a 100x100 limit gives ratios 0.5 and 1.
                float scaleRatioX = avatarTexture.width > maxsize.x ? maxsize.x / avatarTexture.width : 1f;
                float scaleRatioY = avatarTexture.height > maxsize.y ? maxsize.y / avatarTexture.height : 1f;
                
                // The smaller ratio keeps the aspect: 200x100 becomes 100x50 rather than being
                // squeezed to 100x100.
                float scaleRatio = Math.Min(scaleRatioX, scaleRatioY);
                //Seteamos la imagenes
                textureIcon.mainTexture = avatarTexture;
                
                textureIcon.transform.localScale = new Vector2(avatarTexture.width * scaleRatio, avatarTexture.height * scaleRatio);
            }
        });
        //Seteamos el nombre en pantalla
        this.transform.FindChild("Nick").GetComponent<UILabel>().text = userInfo.GetValue("userName").ToString();
    });
             //Cambiamos el estado del jugador Preguntando/Contestando
        this.transform.FindChild("State").GetComponent<UILabel>().text = this.GetState(state);
        SetTextureAvatar(state);
    }

    //Actualiza el estado de juego del usuario
    public void UpdateUser(int id, bool state)
    {
        // Unlike Init, this does not reload the avatar or name; the id argument is ignored.
        this.transform.FindChild("State").GetComponent<UILabel>().text = this.GetState(state);
        SetTextureAvatar(state);
        OnSoundAvatarPlay(state);
    }

    //Elimina el usuario
    public void DeleteUser()
    {
        Destroy(gameObject);
    }

    //Inicializamos las variables
    private void Awake()
    {
        userInfo = new UserInfo();
        textureIcon = this.transform.FindChild("Avatar/Icon").GetComponent<UITexture>();
    }

    //Evnetos callback cuando se presiona sobre el avatar
    private void ShowInfo()
    {
        FriendProfileBehaviour.Instance.Show(userInfo.userId);
    }

    //Localizacion del estado del usuario
    private string GetState(bool ready)
    {
        // True shows the ready text and false the waiting text.
        if (ready == true) {
            return CyteTec.Localization.Localization.Localize("Listo");
        }
        return CyteTec.Localization.Localization.Localize("Espera");
    }

    //Seleccion del color (alpha) e imagenes para cada estado (Preguntnado/contestando)
    private void SetTextureAvatar(bool state)
    {
        // Players who are not ready are drawn at half opacity; newColor is not applied to
        // anything.
        float alpha = (state == true) ? 1.0f : 0.5f;
        Color newColor = new Color(1.0f, 1.0f, 1.0f, alpha);

        this.transform.FindChild("Avatar/Icon").GetComponent<UITexture>().alpha = alpha;
        this.transform.FindChild("Avatar/Avatar Background").GetComponent<UISprite>().alpha = alpha;
        this.transform.FindChild("Background").GetComponent<UISprite>().alpha = alpha;
    }

    //Sonido de selección del avatar
    private void OnSoundAvatarPlay(bool state)
    {
        // The avatar button's click sound plays only when a player becomes ready.
        if (state == true) {
            UIButtonSound uiButtonSound = this.transform.FindChild("Avatar").GetComponent<UIButtonSound>();
            NGUITools.PlaySound(uiButtonSound.audioClip, uiButtonSound.volume, uiButtonSound.pitch);
        }
    }
}
