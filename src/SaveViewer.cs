/*
 * Shows a preview of one save slot: the character name, the gender-specific appearance and the
 * worn armor, all read from that save's playerData.bin. Init reads the file in a fixed order and
 * discards the values it does not use so the reader stays aligned; it keeps only the region, for
 * LoadSave. The panel buttons go to MainMenuManager for loading, and through a yes/no confirmation
 * to the owning SaveList for deletion, which removes the folder and this object.
 */
using System.IO;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

public class SaveViewer : MonoBehaviour, IPointerEnterHandler
{
    [HideInInspector]
    public string saveName;
    public SpineCharacter maleChar, femaleChar;
    public TextMeshProUGUI charName;

    [HideInInspector]
    public SaveList saveList;

    string region;

    public void Init(string saveName, SaveList saveList)
    {
        this.saveList = saveList;
        this.saveName = saveName;

        maleChar.Init();
        femaleChar.Init();

        // FileShare.Read lets other readers open the file at the same time, and the using blocks
        // close it even if a read throws.
        using (var stream = File.Open(LevelPrefs.SavePath + saveName + "/playerData.bin", FileMode.Open, FileAccess.Read, FileShare.Read))
        using (var reader = new BinaryReader(stream))
        {
            // Values read without being kept only advance the stream; the order of every read must
            // match the file layout.
            reader.ReadInt32();

            reader.ReadBoolean();

            Gender gender = (Gender)reader.ReadByte();

            region = reader.ReadString();

            reader.ReadString();

            reader.ReadSingle();
            reader.ReadSingle();

            // Jumps to the fixed byte offset 128 before the next block, however long the strings
            // above were.
            stream.Position = 128;

            reader.ReadBoolean();

            charName.text = reader.ReadString();
            reader.ReadString();

            reader.ReadByte();

            reader.ReadString();

            reader.ReadDouble();

            // The remaining appearance bytes differ by gender: the female branch reads no
            // facial-hair values, and any other gender value reads nothing. The armor reads below
            // therefore depend on this branch consuming the right amount.
            switch (gender)
            {
                case Gender.Male:
                    maleChar.gameObject.SetActive(true);
                    femaleChar.gameObject.SetActive(false);


                    maleChar.SetSkinColor((SpineCharacter.SkinColor)reader.ReadByte());
                    maleChar.BuildDefaultSkin();

                    maleChar.SetFace(reader.ReadInt32());

                    maleChar.SetHair(reader.ReadInt32(), (SpineCharacter.HairColor)reader.ReadByte());

                    maleChar.SetFacialHair(reader.ReadInt32(), (SpineCharacter.HairColor)reader.ReadByte());
                    break;

                case Gender.Female:
                    maleChar.gameObject.SetActive(false);
                    femaleChar.gameObject.SetActive(true);

                    femaleChar.SetSkinColor((SpineCharacter.SkinColor)reader.ReadByte());
                    femaleChar.BuildDefaultSkin();

                    femaleChar.SetFace(reader.ReadInt32());

                    femaleChar.SetHair(reader.ReadInt32(), (SpineCharacter.HairColor)reader.ReadByte());
                    break;

                default:
                    break;
            }

            // Eight equipment slots are read in this fixed order; a slot whose item is not Armor
            // becomes null through the as cast.
            Armor head = ItemSlot.LoadFromStreamOnlyItem(reader) as Armor;
            Armor shoulder1 = ItemSlot.LoadFromStreamOnlyItem(reader) as Armor;
            Armor shoulder2 = ItemSlot.LoadFromStreamOnlyItem(reader) as Armor;
            Armor vest = ItemSlot.LoadFromStreamOnlyItem(reader) as Armor;
            Armor belt = ItemSlot.LoadFromStreamOnlyItem(reader) as Armor;
            Armor pants = ItemSlot.LoadFromStreamOnlyItem(reader) as Armor;
            Armor lArm = ItemSlot.LoadFromStreamOnlyItem(reader) as Armor;
            Armor rArm = ItemSlot.LoadFromStreamOnlyItem(reader) as Armor;

            switch (gender)
            {
                case Gender.Male:
                    // Each argument takes the first item of its pair if present, otherwise the
                    // second; for example, with no shoulder1 item, head is passed.
                    maleChar.UpdateArmor(shoulder1 ?? head, vest ?? shoulder2, pants ?? belt, rArm ?? lArm);
                    break;

                case Gender.Female:
                    femaleChar.UpdateArmor(shoulder1 ?? head, vest ?? shoulder2, pants ?? belt, rArm ?? lArm);
                    break;

                default:
                    break;
            }
        }
    }

    public void ClickPlay()
    {
        AudioManager.Instance.Click();
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseOver();
    }
    public void MouseOver()
    {
        AudioManager.Instance.MouseOver();
    }
    public void LoadSave()
    {
        MainMenuManager.Instance.LoadGame(saveName, region);
    }

    #region Delete
    public void ConfirmDeleteSave()
    {
        // Passes DeleteSave as the callback for the Yes/No popup.
        RiseUtils.Confirmation.Instance.Popup(null, LanguageManager.Instance.GetString("ui.ConfirmDeleteSave"), DeleteSave, RiseUtils.Confirmation.ButtonType.YesNo);
    }
    public void DeleteSave()
    {
        saveList.DeleteSave(this);
    }
    #endregion
}
