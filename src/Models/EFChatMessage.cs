/*
 * Wraps the chat message table of the main database context with query, add, delete and
 * field-by-field update operations. Each write ends with its own SaveChanges, so every call
 * commits at once and none is batched with another. Exceptions from the context are not caught
 * here.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace CalviVel.Models
{
    public class EFChatMessage : IChatMessage
    {
        private CalviVelDbContext context;
        public EFChatMessage(CalviVelDbContext ctx)
        {
            context = ctx;
        }
        //Get
        public IQueryable<TblChatMessage> Messages => context.ChatMessages;

        //Delete
        public TblChatMessage  DeleteMessage(int msgID)
        {
            // The removed entity is returned so the caller can still read its data. An unknown
            // msgID returns null and saves nothing.
            TblChatMessage dbEntry = context.ChatMessages.FirstOrDefault(c => c.MsgID == msgID);
            if (dbEntry != null)
            {
                context.ChatMessages.Remove(dbEntry);
                context.SaveChanges();
                return dbEntry;
            }
            return null;
        }

        //Add
        public bool AddMessage(TblChatMessage msg)
        {
            // No duplicate check runs before the insert; the message is stored as given.
            var entity = context.ChatMessages.Add(msg).Entity;

            if (entity != null)
            {
                context.SaveChanges();
                return true;
            }
            else
                return false;
        }

        //Update
        public bool UpdateMessage(TblChatMessage msg)
        {
            // Despite the variable name, this loads the stored chat message with the same MsgID.
            // When none exists, the update returns false without saving.
            var roleExtend = context.ChatMessages
               .FirstOrDefault(c => c.MsgID == msg.MsgID);
            if (roleExtend != null)
            {
                // Every field except MsgID is copied, and values from msg replace the stored ones
                // even when they are null. Callers must therefore pass the whole message, not just
                // the changed fields.
                roleExtend.UserID = msg.UserID;
                roleExtend.UserName = msg.UserName;
                roleExtend.UserInGame = msg.UserInGame;
                roleExtend.UserAvatar = msg.UserAvatar;
                roleExtend.UserTitleColor = msg.UserTitleColor;
                roleExtend.Message = msg.Message;
                roleExtend.SendDate = msg.SendDate;
                roleExtend.ChatCate = msg.ChatCate;
                roleExtend.PairedUserID = msg.PairedUserID;
                roleExtend.PairedUserName = msg.PairedUserName;
                roleExtend.PairedUserInGame = msg.PairedUserInGame;

                roleExtend.RoleName = msg.RoleName;
                roleExtend.RoleNameFake = msg.RoleNameFake;
                roleExtend.RoleAvatar = msg.RoleAvatar;
                roleExtend.RoleAvatarSmall = msg.RoleAvatarSmall;
                // The sender's network details are overwritten along with the role display fields.
                roleExtend.PublicIP = msg.PublicIP;
                roleExtend.MacAddress = msg.MacAddress;

                context.SaveChanges();
                return true;
            }
            return false;
        }
    }
}
