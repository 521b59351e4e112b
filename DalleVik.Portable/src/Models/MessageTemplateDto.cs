/*
 * Maps a message template to and from its server form: the server's Id is the model's Guid, and
 * the other fields keep their names. The model-taking constructor needs a non-null template, and
 * ConvertToMessageTemplate builds a new model on each call.
 */
using System;

namespace DalleVik.Portable.Models
{
    /// <summary>A group message template as the server keeps it.</summary>
    public class MessageTemplateDto
    {
        public MessageTemplateDto()
        {
        }

        public MessageTemplateDto(MessageTemplate messageTemplate)
        {
            Id = messageTemplate.Guid;
            Type = messageTemplate.Type;
            Text = messageTemplate.Text;
            ModificationDate = messageTemplate.ModificationDate;
        }

        public Guid Id { get; set; }

        public string Type { get; set; }

        public string Text { get; set; }

        public DateTime? ModificationDate { get; set; }

        public MessageTemplate ConvertToMessageTemplate()
        {
            return new MessageTemplate { Guid = Id, Type = Type, Text = Text, ModificationDate = ModificationDate };
        }
    }
}
