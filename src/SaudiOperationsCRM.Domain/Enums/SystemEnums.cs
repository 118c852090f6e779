/*
 * Enumerations of the notification log.
 */
namespace SaudiOperationsCRM.Domain.Enums;

public enum NotificationChannel { Email }

public enum NotificationStatus { Sent, Failed }
