/*
 * The sign-in form: what the user types and where to go afterwards.
 */
using System.ComponentModel.DataAnnotations;

namespace SaudiOperationsCRM.Web.Models;

public sealed class LoginViewModel
{
    [Required, EmailAddress]
    public string Email { get; set; } = "";

    [Required, DataType(DataType.Password)]
    public string Password { get; set; } = "";

    [Display(Name = "Remember me")]
    public bool RememberMe { get; set; }

    public string? ReturnUrl { get; set; }
}
