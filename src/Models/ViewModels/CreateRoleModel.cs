/*
 * Form model with one required role name.
 */
using System.ComponentModel.DataAnnotations;

namespace CalviVel.Models.ViewModels
{
    public class CreateRoleModel
    {
        [Required]
        public string Name { get; set; }
    }
}
