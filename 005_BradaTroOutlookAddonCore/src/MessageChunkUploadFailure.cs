/*
 * Immutable pair holding a message's content reference and the exception raised while uploading
 * it, both set only by the constructor.
 */
using System;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
    public class MessageChunkUploadFailure
    {
        public EmailDataByRefernce MessageContent { get; private set; }

        public Exception UploadError { get; private set; }

        public MessageChunkUploadFailure(EmailDataByRefernce messageContent, Exception uploadError)
        {
            MessageContent = messageContent;
            UploadError = uploadError;
        }
    }
}
